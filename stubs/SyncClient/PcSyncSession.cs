// Part of the back-office PC stand-in: one sync connection to a device and the exchanges the PC
// runs over it, each exactly what SyncServer reads and writes (command byte, payload in the
// StreamExtensions encoding, Deflate when asked, then the device's handshake byte).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ExtensionMethods;
using RetailMobility.Databases.Models;
using RetailMobility.Helpers.Network;

namespace SyncClient
{
    /// <summary>
    /// The PC's end of a sync connection.
    /// </summary>
    public sealed class PcSyncSession : IDisposable
    {
        private readonly TcpClient m_tcClient;
        private readonly Stream m_sStream;

        /// <summary>
        /// Rows a batch
        /// </summary>
        public int BatchSize { get; set; } = 100;

        /// <summary>
        /// Whether batches, stock levels and database files travel Deflate-compressed
        /// </summary>
        public bool Compressed { get; set; }

        private PcSyncSession(TcpClient tcClient)
        {
            m_tcClient = tcClient;
            m_sStream = tcClient.GetStream();
            m_sStream.ReadTimeout = 30000;
        }

        /// <summary>
        /// Connects to a device's sync port.
        /// </summary>
        public static PcSyncSession Connect(string strHost, int intPort)
        {
            return new PcSyncSession(new TcpClient(strHost, intPort));
        }

        /// <summary>
        /// Waits on a loopback port as a paired PC for a device to connect over Bluetooth; the
        /// device opens with the integer 4.
        /// </summary>
        public static PcSyncSession Listen(TcpListener tlListener)
        {
            var pssSession = new PcSyncSession(tlListener.AcceptTcpClient());
            int intHello = pssSession.m_sStream.ReadInteger();
            if (intHello != 4)
                throw new IOException("Device opened with " + intHello + ", not 4");
            return pssSession;
        }

        private void Send(SyncCommand scCommand)
        {
            m_sStream.WriteByte((byte)scCommand);
        }

        private void Expect(SyncResponse srResponse)
        {
            int intByte = m_sStream.ReadByte();
            if (intByte != (byte)srResponse)
                throw new IOException("Expected " + srResponse + " (" + (byte)srResponse + "), got " + intByte);
        }

        public void Ping()
        {
            Send(SyncCommand.Ping);
            Expect(SyncResponse.Success);
        }

        public Guid GetStocktakeID()
        {
            Send(SyncCommand.GetStocktakeID);
            Guid gID = m_sStream.ReadGuid();
            Expect(SyncResponse.GetStocktakeIDCompleted);
            return gID;
        }

        public void SetStocktakeID(Guid gID)
        {
            Send(SyncCommand.SetStocktakeID);
            m_sStream.WriteGuid(gID);
            Expect(SyncResponse.SetStocktakeIDCompleted);
        }

        /// <summary>
        /// Replaces the device's stock items with the CSV's (ItemID,Code,Description,Price,IsPromotion).
        /// </summary>
        public int UploadStockItems(string strCsv)
        {
            var lstItems = CsvFile.Read(strCsv).Select(f => new DBStockItems(int.Parse(f[0]), f[1], f[2], decimal.Parse(f[3], CultureInfo.InvariantCulture), bool.Parse(f[4]))).ToList();
            Send(SyncCommand.PrepareUploadStockItems);
            m_sStream.WriteInteger(lstItems.Count);
            Expect(SyncResponse.PrepareUploadStockItemsCompleted);
            UploadBatches(SyncCommand.UploadStockItems, SyncResponse.UploadStockItemsCompleted, lstItems, (s, r) => r.Export(s));
            return lstItems.Count;
        }

        /// <summary>
        /// Replaces the device's stock codes with the CSV's (CodeID,ItemID,Code).
        /// </summary>
        public int UploadStockCodes(string strCsv)
        {
            var lstCodes = CsvFile.Read(strCsv).Select(f => new DBStockCodes(int.Parse(f[0]), int.Parse(f[1]), f[2])).ToList();
            Send(SyncCommand.PrepareUploadStockCodes);
            m_sStream.WriteInteger(lstCodes.Count);
            Expect(SyncResponse.PrepareUploadStockCodesCompleted);
            UploadBatches(SyncCommand.UploadStockCodes, SyncResponse.UploadStockCodesCompleted, lstCodes, (s, r) => r.Export(s));
            return lstCodes.Count;
        }

        /// <summary>
        /// Replaces the device's products with the CSV's (ProductCode,Description,StandardPrice,
        /// Condition,PriceFlag,CurrentPrice,PromoEndDate,InfoFlags; an empty optional field is left out).
        /// </summary>
        public int UploadProducts(string strCsv)
        {
            List<string[]> lstProducts = CsvFile.Read(strCsv);
            Send(SyncCommand.PrepareUploadProducts);
            Expect(SyncResponse.PrepareUploadProductsCompleted);
            UploadBatches(SyncCommand.BatchUploadProducts, SyncResponse.BatchUploadProductsCompleted, lstProducts, WriteProduct);
            return lstProducts.Count;
        }

        private static void WriteProduct(Stream sStream, string[] astrFields)
        {
            sStream.WriteString(astrFields[0]);
            sStream.WriteString(astrFields[1]);
            sStream.WriteDecimal(decimal.Parse(astrFields[2], CultureInfo.InvariantCulture));

            byte bytMask = 0;
            for (int intField = 3; intField < 8; intField++)
                if (astrFields.Length > intField && astrFields[intField].Length > 0)
                    bytMask |= (byte)(1 << (intField - 3));
            sStream.WriteByte(bytMask);

            if ((bytMask & 0x01) != 0)
                sStream.WriteByte((byte)astrFields[3][0]);
            if ((bytMask & 0x02) != 0)
                sStream.WriteByte((byte)astrFields[4][0]);
            if ((bytMask & 0x04) != 0)
                sStream.WriteDecimal(decimal.Parse(astrFields[5], CultureInfo.InvariantCulture));
            if ((bytMask & 0x08) != 0)
                sStream.WriteDateTime(DateTime.Parse(astrFields[6], CultureInfo.InvariantCulture));
            if ((bytMask & 0x10) != 0)
                sStream.WriteString(astrFields[7]);
        }

        /// <summary>
        /// Replaces the device's barcodes with the CSV's (Barcode,ProductCode).
        /// </summary>
        public int UploadBarcodes(string strCsv)
        {
            List<string[]> lstBarcodes = CsvFile.Read(strCsv);
            Send(SyncCommand.PrepareUploadBarcodes);
            Expect(SyncResponse.PrepareUploadBarcodesCompleted);
            UploadBatches(SyncCommand.BatchUploadBarcodes, SyncResponse.BatchUploadBarcodesCompleted, lstBarcodes, (s, f) => { s.WriteString(f[0]); s.WriteString(f[1]); });
            return lstBarcodes.Count;
        }

        /// <summary>
        /// Sends the rows in batches: compressed flag, row count, data length, data.
        /// </summary>
        private void UploadBatches<T>(SyncCommand scCommand, SyncResponse srDone, List<T> lstRows, Action<Stream, T> actWrite)
        {
            for (int intStart = 0; intStart < lstRows.Count; intStart += BatchSize)
            {
                List<T> lstBatch = lstRows.Skip(intStart).Take(BatchSize).ToList();
                byte[] abytData;
                using (var msData = new MemoryStream())
                {
                    using (Stream sRecords = Compressed ? new DeflateStream(msData, CompressionMode.Compress, true) : msData)
                        foreach (T tRow in lstBatch)
                            actWrite(sRecords, tRow);
                    abytData = msData.ToArray();
                }

                Send(scCommand);
                m_sStream.WriteBoolean(Compressed);
                m_sStream.WriteInteger(lstBatch.Count);
                m_sStream.WriteInteger(abytData.Length);
                m_sStream.WriteBytes(abytData);
                Expect(srDone);
            }
        }

        public int GetStockScanCount()
        {
            Send(SyncCommand.GetStockScanCount);
            int intCount = m_sStream.ReadInteger();
            Expect(SyncResponse.GetStockScanCountCompleted);
            return intCount;
        }

        /// <summary>
        /// Fetches every stock level in batches into the CSV (LevelID,User,ItemID,Location,Count,Timestamp).
        /// </summary>
        public int DownloadStockLevels(string strCsv)
        {
            Send(SyncCommand.PrepareDownloadStockLevels);
            int intTotal = m_sStream.ReadInteger();
            Expect(SyncResponse.PrepareDownloadStockLevelsCompleted);

            var lstLevels = new List<DBStockLevels>();
            for (int intStart = 0; intStart < intTotal; intStart += BatchSize)
            {
                Send(SyncCommand.DownloadStockLevels);
                m_sStream.WriteBoolean(Compressed);
                m_sStream.WriteInteger(intStart);
                m_sStream.WriteInteger(BatchSize);
                int intRows = m_sStream.ReadInteger();
                byte[] abytData = m_sStream.ReadBytes(m_sStream.ReadInteger());
                Expect(SyncResponse.DownloadStockLevelsCompleted);

                using (Stream sRecords = Compressed ? new DeflateStream(new MemoryStream(abytData), CompressionMode.Decompress) : (Stream)new MemoryStream(abytData))
                {
                    for (int intRow = 0; intRow < intRows; intRow++)
                    {
                        var slLevel = new DBStockLevels();
                        slLevel.Import(sRecords);
                        lstLevels.Add(slLevel);
                    }
                }
            }

            CsvFile.Write(strCsv, "LevelID,User,ItemID,Location,Count,Timestamp", lstLevels.Select(l => new[]
            {
                l.LevelID.ToString(), l.User, l.ItemID.ToString(), l.Location.ToString(), l.Count.ToString(), l.Timestamp.ToString("o", CultureInfo.InvariantCulture)
            }));
            return lstLevels.Count;
        }

        public void ClearStockLevels()
        {
            Send(SyncCommand.ClearStockLevels);
            Expect(SyncResponse.ClearStockLevelsCompleted);
        }

        /// <summary>
        /// Saves the device's database file; answers its size.
        /// </summary>
        public int DownloadDatabase(string strFile)
        {
            Send(SyncCommand.DownloadDatabase);
            m_sStream.WriteBoolean(Compressed);
            byte[] abytData;
            if (Compressed)
            {
                int intRawSize = m_sStream.ReadInteger();
                abytData = Inflate(m_sStream.ReadBytes(m_sStream.ReadInteger()));
                if (abytData.Length != intRawSize)
                    throw new IOException("Database is " + abytData.Length + " bytes, not " + intRawSize);
            }
            else
            {
                abytData = m_sStream.ReadBytes(m_sStream.ReadInteger());
            }
            Expect(SyncResponse.DownloadDatabaseCompleted);
            File.WriteAllBytes(strFile, abytData);
            return abytData.Length;
        }

        /// <summary>
        /// Replaces the device's database with the file.
        /// </summary>
        public void UploadDatabase(string strFile)
        {
            byte[] abytRaw = File.ReadAllBytes(strFile);
            Send(SyncCommand.UploadDatabase);
            m_sStream.WriteBoolean(Compressed);
            if (Compressed)
            {
                byte[] abytPacked = Deflate(abytRaw);
                m_sStream.WriteInteger(abytPacked.Length);
                m_sStream.WriteInteger(abytRaw.Length);
                m_sStream.WriteBytes(abytPacked);
            }
            else
            {
                m_sStream.WriteInteger(abytRaw.Length);
                m_sStream.WriteBytes(abytRaw);
            }
            Expect(SyncResponse.UploadDatabaseCompleted);
        }

        public void DownloadConfiguration(string strFile)
        {
            Send(SyncCommand.DownloadConfiguration);
            string strXml = m_sStream.ReadString();
            Expect(SyncResponse.DownloadConfigurationCompleted);
            File.WriteAllText(strFile, strXml);
        }

        public void UploadConfiguration(string strFile)
        {
            Send(SyncCommand.UploadConfiguration);
            m_sStream.WriteString(File.ReadAllText(strFile));
            Expect(SyncResponse.UploadConfigurationCompleted);
        }

        public DateTime GetProductDataTimestamp()
        {
            Send(SyncCommand.GetProductDataTimestamp);
            DateTime dtStamp = m_sStream.ReadDateTime();
            Expect(SyncResponse.GetProductDataTimestampCompleted);
            return dtStamp;
        }

        public void SetProductDataTimestamp(DateTime dtStamp)
        {
            Send(SyncCommand.SetProductDataTimestamp);
            m_sStream.WriteDateTime(dtStamp);
            Expect(SyncResponse.SetProductDataTimestampCompleted);
        }

        /// <summary>
        /// Ends the sync; the device answers with the text "ExitSync".
        /// </summary>
        public string ExitSync()
        {
            Send(SyncCommand.ExitSync);
            return Encoding.ASCII.GetString(m_sStream.ReadBytes(SyncCommand.ExitSync.ToString().Length));
        }

        /// <summary>
        /// Ends the exchange; the device echoes the command byte.
        /// </summary>
        public void ShelfExitSync()
        {
            Send(SyncCommand.ShelfExitSync);
            if (m_sStream.ReadByte() != (byte)SyncCommand.ShelfExitSync)
                throw new IOException("ShelfExitSync not echoed");
        }

        /// <summary>
        /// Closes the app on the device; it echoes the command byte first.
        /// </summary>
        public void KillApplication()
        {
            Send(SyncCommand.KillApplication);
            if (m_sStream.ReadByte() != (byte)SyncCommand.KillApplication)
                throw new IOException("KillApplication not echoed");
        }

        /// <summary>
        /// Asks the device at the address for its name, ID, sync port and stocktake ID, asking again
        /// every half second as a PC's broadcast does; answers null when nothing answers in time.
        /// </summary>
        public static string Discover(IPEndPoint ieDevice, int intTimeoutMs)
        {
            using (var ucClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                ucClient.Client.ReceiveTimeout = 500;
                for (int intWaited = 0; intWaited < intTimeoutMs; intWaited += 500)
                {
                    ucClient.Send(new byte[] { 1 }, 1, ieDevice);
                    try
                    {
                        IPEndPoint ieFrom = null;
                        using (var msReply = new MemoryStream(ucClient.Receive(ref ieFrom)))
                            return "name=" + msReply.ReadString() + " id=" + msReply.ReadGuid() + " port=" + msReply.ReadInteger() + " stocktake=" + msReply.ReadGuid();
                    }
                    catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut || e.SocketErrorCode == SocketError.ConnectionRefused)
                    {
                        System.Threading.Thread.Sleep(e.SocketErrorCode == SocketError.ConnectionRefused ? 500 : 0);
                    }
                }
                return null;
            }
        }

        private static byte[] Deflate(byte[] abytData)
        {
            using (var msData = new MemoryStream())
            {
                using (var dsCompress = new DeflateStream(msData, CompressionMode.Compress, true))
                    dsCompress.Write(abytData, 0, abytData.Length);
                return msData.ToArray();
            }
        }

        private static byte[] Inflate(byte[] abytData)
        {
            using (var dsDecompress = new DeflateStream(new MemoryStream(abytData), CompressionMode.Decompress))
            using (var msData = new MemoryStream())
            {
                dsDecompress.CopyTo(msData);
                return msData.ToArray();
            }
        }

        public void Dispose()
        {
            m_sStream.Dispose();
            m_tcClient.Dispose();
        }
    }
}
