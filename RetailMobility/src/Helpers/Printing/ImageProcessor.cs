using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using SkiaSharp;

namespace RetailMobility.Helpers.Printing
{
    /// <summary>
    /// Turns an RGBA bitmap into 1-bit rows (1 = black), packed eight pixels to a byte.
    /// </summary>
    class ImageProcessor
    {
        private byte[,] m_abytPixels;
        /// <summary>
        /// Threshold for what is considered a black pixel as a sum of RGB components.
        /// Anything closer to black on the scale than this value should be considered black
        /// </summary>
        private const int BITMAP_BINARY_THRESHOLD = 192;

        /// <summary>
        /// This constant is not read anywhere in this class.
        /// </summary>
        private const bool STRIPE1_ORDER_RTL = true;

        /// <summary>
        /// Characters Per Line
        /// </summary>
        public int Width { get; }

        /// <summary>
        /// Number of printable lines
        /// </summary>
        public int Height { get; }

        /// <summary>
        /// Constructs a ImageProcessor object, loading the pixels
        /// from the given bitmap object.
        /// </summary>
        /// <param name="bBitmap">
        /// The bitmap object from which to load the pixels
        /// </param>
        public ImageProcessor(SKBitmap bBitmap)
        {
            this.Width = bBitmap.Width;
            this.Height = bBitmap.Height;
            this.m_abytPixels = LoadBitmap(bBitmap);
        }

        /// <summary>
        /// Takes the next line of pixels from the image, returning them.
        /// </summary>
        /// <returns>
        /// The next line of the loaded bitmap in bit format
        /// </returns>
        public byte[] TakeStripe1(int intY)
        {
            // Row bytes are produced LSB-first by LoadBitmap, so the read mask is seeded at the
            // high bit instead, and each byte's bit order is mirrored.
            int bytOrVal;
            using (var bits = new BitBuffer())
            {
                bytOrVal = 0x80;
                for (int x = 0; x < m_abytPixels.GetLength(1) * 8; x++)
                {
                    //Get Pixel from Bitmap
                    bits.PushBit((m_abytPixels[intY, x >> 3] & bytOrVal) != 0); //push single bit to m_msBuffer, to be added when buffer is byte aligned

                    //Updat BytOrVal for next byte
                    bytOrVal >>= 1; //shift bit over
                    // Restarting at 0x80 every eight pixels tracks x >> 3; the mask never reaches
                    // 0x100 because it only shifts right.
                    if (bytOrVal >= 0x100 || bytOrVal == 0) bytOrVal = 0x80; //Reset for next byte
                }

                // The loop covers the row's last byte whole, so a partial byte is written too; the
                // whole row is then reversed byte-wise.
                return bits.GetBytes(true);
            }
        }

        /// <summary>
        /// Column-major output for 24-dot stripes: each x gives 24 bits (3 bytes), top row first.
        /// </summary>
        public byte[] TakeStripe24(int intYStart)
        {
            int bytOrVal;

            using (var bits = new BitBuffer())
            {
                bytOrVal = 1;
                for (int x = 0; x < this.Width; x++)
                {
                    for (int intStripeOffset = 0; intStripeOffset < 24; intStripeOffset++)
                    {
                        //Get Pixel from Bitmap
                        if (intStripeOffset >= this.Height - intYStart)
                        {
                            bits.PushBit(false);
                        } else
                        {
                            bits.PushBit((m_abytPixels[intStripeOffset + intYStart, x >> 3] & bytOrVal) != 0);
                        }
                    }

                    //Updat BytOrVal for next byte
                    bytOrVal <<= 1; //shift bit over
                    // Mask runs 1, 2 … 0x80 matching LoadBitmap's LSB-first packing; wrapping
                    // every 8 columns follows x >> 3.
                    if (bytOrVal >= 0x100) bytOrVal = 1; //Reset for next byte
                }

                return bits.GetBytes();
            }
        }

        /// <summary>
        /// Tells whether the next line has some pixels in it
        /// </summary>
        /// <returns>True if printable</returns>
        public bool LineHasBlackPixels(int intY)
        {
            //Check pixel
            foreach (var b in TakeStripe1(intY))
            {
                // Any non-zero byte means at least one black pixel.
                if (b != 0x00)
                {
                    return true;
                }
            }

            return false;
        }

        public byte[] TakeTIFF(int intY)
        {
            // One row at a time is compressed, from the TakeStripe1 form.
            return ImageCompressor.Compress(TakeStripe1(intY));
        }

        /// <summary>
        /// Loads a bitmap object in memory,
        /// storing its pixels as bits in the private buffer
        /// </summary>
        /// <param name="bBitmap">
        /// The bitmap object from which the pixel
        /// information should be retrieved.  
        /// </param>
        private static byte[,] LoadBitmap(SKBitmap bBitmap)
        {
            const int BYTE_SIZE = 8;

            int intImageWidth;
            byte[,] abytPixels;
            byte[] abyBitmapLine;
            int intOffset;
            int intBitBuffer;
            int intBitsStuffed;
            int intWriteIndex;
            int intRowSize;

            // Rounds up to whole bytes, e.g. width 203 gives 26 bytes per row.
            intImageWidth = (bBitmap.Width + BYTE_SIZE - 1) / BYTE_SIZE;

            abytPixels = new byte[bBitmap.Height, intImageWidth];

            // RowBytes can exceed Width × 4 through padding, so rows are stepped by it, not by
            // width.
            intRowSize = bBitmap.Info.RowBytes;
            abyBitmapLine = new byte[intRowSize];

            //Pin pixel pointer
            IntPtr ptr = bBitmap.GetPixels();
            // This pins the IntPtr value, not the pixel memory; the pixels stay owned by the
            // SKBitmap, which must outlive the copy loop.
            GCHandle buff = GCHandle.Alloc(ptr, GCHandleType.Pinned);

            try
            {
                for (int intOuter = 0; intOuter < bBitmap.Height; ++intOuter)
                {
                    //Copy line from Bitmap to local buffer
                    Marshal.Copy((IntPtr)(ptr.ToInt64() + intOuter * intRowSize), abyBitmapLine, 0, intRowSize);

                    intOffset = 0;
                    intBitsStuffed = 0;
                    intBitBuffer = 0;
                    intWriteIndex = 0;

                    for (int intInner = 0; intInner < bBitmap.Width; ++intInner)
                    {
                        if (GetPixelFromRGBA(abyBitmapLine, intOffset))  //check pixel
                        {     
                            // Bit 8 is set and then shifted down, so the first pixel of each group
                            // of eight ends in bit 0.
                            intBitBuffer |= 0x100;      //and place into buffer
                        }

                        // Four bytes per pixel is assumed, so the bitmap must be a 32-bit
                        // RGBA/BGRA type.
                        intOffset += 4;         //skip alpha channel
                        intBitBuffer >>= 1;     //shift the bits over

                        if (++intBitsStuffed >= BYTE_SIZE)
                        {
                            abytPixels[intOuter, intWriteIndex++] = (byte)intBitBuffer;     //store the completed byte
                            intBitBuffer = 0;
                            intBitsStuffed = 0;
                        }
                    }

                    if (intBitsStuffed > 0)
                    {
                        // A partial last byte gets the shifts it is short of, so its first pixel
                        // is in bit 0 too, e.g. 3 pixels occupy bits 0–2.
                        abytPixels[intOuter, intWriteIndex] = (byte)(intBitBuffer >> (BYTE_SIZE - intBitsStuffed));
                    }
                }
            }
            finally
            {
                //Release pointers safely
                buff.Free();
            }

            return abytPixels;
        }

        /// <summary>
        /// Gets a single pixel from an RGBA bitmap by index
        /// </summary>
        /// <param name="abytBuffer">RGBA bitmap buffer</param>
        /// <param name="intOffset">Offset of RGBA pattern</param>
        /// <returns>True if pixel is black</returns>
        public static bool GetPixelFromRGBA(byte[] abytBuffer, int intOffset)
        {
            float fltAlpha;
            int intR, intG, intB;

            //Get rgba
            intR = abytBuffer[intOffset];
            intG = abytBuffer[intOffset + 1];
            intB = abytBuffer[intOffset + 2];
            // Alpha-blends against white: a fully transparent pixel reads as 255,255,255 and is
            // never black.
            fltAlpha = abytBuffer[intOffset + 3] / 255f;

            // With alpha 0.5 and R 0, R becomes 127.5, truncated to 127.
            intR = (int)Math.Min(Math.Max(intR * fltAlpha + (255 * (1 - fltAlpha)), 0), 255);
            intG = (int)Math.Min(Math.Max(intG * fltAlpha + (255 * (1 - fltAlpha)), 0), 255);
            intB = (int)Math.Min(Math.Max(intB * fltAlpha + (255 * (1 - fltAlpha)), 0), 255);

            //Check pixel
            return intR + intG + intB < BITMAP_BINARY_THRESHOLD;
        }

        /// <summary>
        /// PackBits-style run-length encoding: count byte n ≥ 0 means n+1 literal bytes follow; a
        /// count byte of 257 − r repeats the next byte r times.
        /// </summary>
        private class ImageCompressor
        {
            public byte Data;
            public int Repeat;

            private ImageCompressor(byte bytData)
            {
                Data = bytData;
                Repeat = 1;
            }

            public static byte[] Compress(byte[] abytSource)
            {
                var lstCompressors = BreakDownByteArray(abytSource);
                var lstUncompressedBuffer = new List<byte>();
                var lstOutput = new List<byte>();
                foreach (var icCompressor in lstCompressors)
                {
                    if (icCompressor.Repeat <= 1)
                    {
                        lstUncompressedBuffer.Add(icCompressor.Data);
                        // Literal runs are capped at 128 bytes, the most one count byte 0..127 can
                        // describe.
                        if (lstUncompressedBuffer.Count >= 128)
                        {
                            lstOutput.Add((byte)(lstUncompressedBuffer.Count - 1));
                            lstOutput.AddRange(lstUncompressedBuffer);
                            lstUncompressedBuffer.Clear(); 
                        }
                    } else 
                    {
                        if (lstUncompressedBuffer.Count > 0)
                        {
                            lstOutput.Add((byte)(lstUncompressedBuffer.Count - 1));
                            lstOutput.AddRange(lstUncompressedBuffer);
                            lstUncompressedBuffer.Clear(); 
                        }
                        // A run of 2 gives 255 (-1 as signed). Runs above 129 are not split and
                        // would overflow the count byte.
                        lstOutput.Add((byte)(257 - icCompressor.Repeat));
                        lstOutput.Add(icCompressor.Data);
                    }
                }

                if (lstUncompressedBuffer.Count > 0)
                {
                    lstOutput.Add((byte)(lstUncompressedBuffer.Count - 1));
                    lstOutput.AddRange(lstUncompressedBuffer);
                    lstUncompressedBuffer.Clear(); 
                }

                // If the encoded row exceeds 72 bytes it is replaced by plain literal chunks of up
                // to 128 bytes each.
                if (lstOutput.Count > 72)
                {
                    lstOutput.Clear();
                    foreach (var abytChunk in Chunkify(abytSource, 128))
                    {
                        lstOutput.Add((byte) (abytChunk.Length - 1));
                        lstOutput.AddRange(abytChunk);
                    }

                }

                return lstOutput.ToArray();
            }

            private static IEnumerable<byte[]> Chunkify(byte[] abytSource, int intChunkSize)
            {
                var atSource = abytSource.AsEnumerable();
                // Skip chains on the lazy sequence, so each pass re-enumerates from the start.
                while (atSource.Any())
                {
                    yield return atSource.Take(intChunkSize).ToArray();
                    atSource = atSource.Skip(intChunkSize);
                }
            }

            private static LinkedList<ImageCompressor> BreakDownByteArray(byte[] abytSource)
            {
                var lstList = new LinkedList<ImageCompressor>();

                bool blnEndContext = true;
                foreach (var currentByte in abytSource)
                {
                    if (blnEndContext)       //initial byte or break in string
                    {
                        //begin a new context
                        lstList.AddLast(new ImageCompressor(currentByte));
                        blnEndContext = false;
                    } else if (lstList.Last.Value.Data == currentByte)
                    {
                        //we are in the same context and the bytes match
                        //increment our repeat count
                        lstList.Last.Value.Repeat++;
                    } else
                    {
                        //end the context
                        lstList.AddLast(new ImageCompressor(currentByte));
                    }
                }

                return lstList;
            }

        }
    }
}
