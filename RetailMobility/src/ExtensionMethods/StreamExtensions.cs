/*
 * Extension methods that write and read values on a stream in a fixed binary layout, so data
 * written with the Write methods is read back by calling the matching Read methods in the same
 * order. Integers and longs use BitConverter's machine byte order. Strings are a four-byte byte
 * count followed by UTF-8 bytes, decimals are four integers, and dates are tick counts. The Read
 * methods stop with an exception if the stream ends early, while GetMemoryStream returns whatever
 * arrived. Guid and DateTime helpers for BinaryReader and BinaryWriter use the same 16-byte Guid
 * layout and tick encoding.
 */
using System;
using System.IO;
using System.Text;

namespace ExtensionMethods
{
   public static class StreamExtensions
   {
      /// <summary>
      /// Created on first use and then reused; constructed without a byte order mark preamble.
      /// </summary>
      static UTF8Encoding m_eStringEncoding;

      static UTF8Encoding StringEncoding
      {
         get 
         {
            if (m_eStringEncoding == null)
               m_eStringEncoding = new UTF8Encoding(false);

            return m_eStringEncoding;
         }
      }

      /// <summary>
      /// Returns exactly intLength bytes, looping because Read may return fewer bytes than asked.
      /// The buffer starts at min(intLength, 4096) and doubles up to intLength, so a large length
      /// read from corrupt data does not allocate everything up front. For example, 10000 bytes
      /// grows the buffer 4096, then 8192, then 10000.
      /// </summary>
      public static byte [] ReadBytes(this Stream sStream, int intLength)
      {
         const int INITIALSIZE = 4096;

         if (intLength < 0)
            throw new InvalidDataException("Invalid length reading from stream");

         // the buffer grows with the data actually received
         byte [] abyData = new byte[Math.Min(intLength, INITIALSIZE)];

         int intOffset = 0;
         int intRemaining = intLength;
         int intRead;

         while (intRemaining > 0)
         {
            if (intOffset == abyData.Length)
               Array.Resize(ref abyData, (int)Math.Min((long)intLength, (long)abyData.Length * 2));

            intRead = sStream.Read(abyData, intOffset, Math.Min(abyData.Length - intOffset, intRemaining));

            // A return of zero means the stream has ended before the requested length arrived.
            if (intRead == 0)
            {
               // connection failure
               throw new Exception("Read failure reading from stream");
            }
               
            intOffset += intRead;
            intRemaining -= intRead;
         }

         return abyData;
      }

      public static void WriteBytes(this Stream sStream, byte [] abytData)
      {
         sStream.Write(abytData, 0, abytData.Length);
      }

      public static int ReadInteger(this Stream sStream)
      {
         return BitConverter.ToInt32(sStream.ReadBytes(sizeof(int)), 0);
      }

      public static long ReadLong(this Stream sStream)
      {
         return BitConverter.ToInt64(sStream.ReadBytes(sizeof(long)), 0);
      }

      /// <summary>
      /// Any nonzero byte reads as true, which matches the 1 and 0 that WriteBoolean writes.
      /// </summary>
      public static bool ReadBoolean(this Stream sStream)
      {
         return sStream.ReadByte() != 0;
      }

      /// <summary>
      /// Reads the layout WriteString produces. A negative prefix makes ReadBytes throw
      /// InvalidDataException.
      /// </summary>
      public static string ReadString(this Stream sStream)
      {
         int intLength = sStream.ReadInteger();

         byte [] abyData = sStream.ReadBytes(intLength);

         return StringEncoding.GetString(abyData, 0, intLength);
      }

      public static decimal ReadDecimal(this Stream sStream)
      {
         // The four integers are read in decimal.GetBits order, the same order WriteDecimal writes
         // them.
         return new decimal(new int [] {sStream.ReadInteger(),
                                     sStream.ReadInteger(),
                                     sStream.ReadInteger(),
                                     sStream.ReadInteger()});
      }

      public static char ReadChar(this Stream sStream)
      {
         return Convert.ToChar(sStream.ReadByte());
      }

      /// <summary>
      /// Expects the 16-byte layout that Guid.ToByteArray produces in WriteGuid.
      /// </summary>
      public static Guid ReadGuid(this Stream sStream)
      {
         return new Guid(sStream.ReadBytes(16));
      }

      public static DateTime ReadDateTime(this Stream sStream)
      {
         // Only ticks are stored, so the result's Kind is Unspecified.
         return new DateTime(sStream.ReadLong());
      }

      public static void WriteInteger(this Stream sStream, int intValue)
      {
         sStream.WriteBytes(BitConverter.GetBytes(intValue));
      }

      public static void WriteLong(this Stream sStream, long lngValue)
      {
         sStream.WriteBytes(BitConverter.GetBytes(lngValue));
      }
      
      public static void WriteBoolean(this Stream sStream, bool blnValue)
      {
         if (blnValue)
            sStream.WriteByte(1);
         else
            sStream.WriteByte(0);
      }

      public static void WriteString(this Stream sStream, string strValue)
      {
         // The prefix is the UTF-8 byte count, not the character count, because ReadString needs
         // to know how many bytes to consume.
         byte [] abyData = StringEncoding.GetBytes(strValue);

         sStream.WriteInteger(abyData.Length);
         sStream.WriteBytes(abyData);
      }

      public static void WriteDecimal(this Stream sStream, decimal decValue)
      {
         int [] aintBits = decimal.GetBits(decValue);

         sStream.WriteInteger(aintBits[0]);
         sStream.WriteInteger(aintBits[1]);
         sStream.WriteInteger(aintBits[2]);
         sStream.WriteInteger(aintBits[3]);
      }

      public static void WriteGuid(this Stream sStream, Guid gValue)
      {
         sStream.WriteBytes(gValue.ToByteArray());
      }

      public static void WriteDateTime(this Stream sStream, DateTime dtValue)
      {
         sStream.WriteLong(dtValue.Ticks);
      }

      /// <summary>
      /// Copies up to intLength bytes in chunks of 1024. Unlike ReadBytes, it stops without error
      /// at end of stream, so the result may be shorter than intLength.
      /// </summary>
      public static MemoryStream GetMemoryStream(this Stream nsStream, int intLength)
      {
         const int BUFFERSIZE = 1024;

         MemoryStream msResult;
         byte [] abyData = new byte[BUFFERSIZE];

         int intRead = 0;
         int intRemaining = intLength;

         msResult = new MemoryStream();

         while (intRemaining > 0)
         {
            int intThisRead = nsStream.Read(abyData, 0, Math.Min(abyData.Length, intRemaining));

            if (intThisRead == 0)
               break;

            if (intThisRead > 0)
               msResult.Write(abyData, 0, intThisRead);

            intRead += intThisRead;
            intRemaining -= intThisRead;
         }

         // Rewinds the result so the caller reads from its first byte.
         msResult.Seek(0, SeekOrigin.Begin);

         return msResult;
      }

      public static Guid ReadGuid(this BinaryReader brReader)
      {
         // If fewer than 16 bytes remain, BinaryReader.ReadBytes returns a short array and the
         // Guid constructor throws.
         return new Guid(brReader.ReadBytes(16));
      }

      public static DateTime ReadDateTime(this BinaryReader brReader)
      {
         return new DateTime(brReader.ReadInt64());
      }

      public static void Write(this BinaryWriter bwWriter, Guid gValue)
      {
         // Write(byte[]) writes the raw bytes with no length prefix, so ReadGuid can read exactly
         // 16 bytes back.
         bwWriter.Write(gValue.ToByteArray());
      }

      public static void Write(this BinaryWriter bwWriter, DateTime dtValue)
      {
         bwWriter.Write(dtValue.Ticks);
      }
   }
}
