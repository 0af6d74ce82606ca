// Start of the back-office PC stand-in: connects to a device's sync port (or listens on a loopback
// port as a paired Bluetooth PC) and runs one exchange a command line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace SyncClient
{
    public static class Program
    {
        private const string USAGE = @"usage: SyncClient [--host HOST] [--port PORT | --listen PORT] [--compressed] [--batch N] [COMMAND ...]
Each COMMAND argument (or each line of standard input when none is given) is one exchange:
  ping | get-stocktake-id | set-stocktake-id GUID
  upload-stock-items CSV | upload-stock-codes CSV | upload-products CSV | upload-barcodes CSV
  scan-count | download-stock-levels CSV | clear-stock-levels
  download-database FILE | upload-database FILE
  download-config FILE | upload-config FILE
  get-product-timestamp | set-product-timestamp DATETIME
  exit-sync | shelf-exit | kill
  discover [PORT]   (UDP, without a sync connection)";

        public static int Main(string[] astrArgs)
        {
            string strHost = "127.0.0.1";
            int intPort = 10000;
            int intListen = 0;
            bool blnCompressed = false;
            int intBatch = 100;
            var lstCommands = new List<string>();

            for (int intArg = 0; intArg < astrArgs.Length; intArg++)
            {
                switch (astrArgs[intArg])
                {
                    case "--host": strHost = astrArgs[++intArg]; break;
                    case "--port": intPort = int.Parse(astrArgs[++intArg]); break;
                    case "--listen": intListen = int.Parse(astrArgs[++intArg]); break;
                    case "--compressed": blnCompressed = true; break;
                    case "--batch": intBatch = int.Parse(astrArgs[++intArg]); break;
                    case "--help": Console.WriteLine(USAGE); return 0;
                    default: lstCommands.Add(astrArgs[intArg]); break;
                }
            }

            if (lstCommands.Count == 0)
            {
                string strLine;
                while ((strLine = Console.ReadLine()) != null)
                    if (strLine.Trim().Length > 0)
                        lstCommands.Add(strLine.Trim());
            }

            try
            {
                if (lstCommands.All(c => c.StartsWith("discover")))
                {
                    foreach (string strCommand in lstCommands)
                        Console.WriteLine(Discover(strHost, strCommand));
                    return 0;
                }

                PcSyncSession pssSession;
                TcpListener tlListener = null;
                if (intListen > 0)
                {
                    tlListener = new TcpListener(IPAddress.Loopback, intListen);
                    tlListener.Start();
                    Console.WriteLine("listening on 127.0.0.1:" + intListen);
                    pssSession = PcSyncSession.Listen(tlListener);
                }
                else
                {
                    pssSession = PcSyncSession.Connect(strHost, intPort);
                }

                using (pssSession)
                {
                    pssSession.Compressed = blnCompressed;
                    pssSession.BatchSize = intBatch;
                    foreach (string strCommand in lstCommands)
                        Console.WriteLine(strCommand + ": " + Run(pssSession, strCommand));
                }
                tlListener?.Stop();
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("error: " + e.Message);
                return 1;
            }
        }

        private static string Discover(string strHost, string strCommand)
        {
            string[] astrParts = strCommand.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            int intPort = astrParts.Length > 1 ? int.Parse(astrParts[1]) : 21568;
            return PcSyncSession.Discover(new IPEndPoint(IPAddress.Parse(strHost), intPort), 3000) ?? "no answer";
        }

        /// <summary>
        /// Runs one command line over the session and answers what it returned.
        /// </summary>
        public static string Run(PcSyncSession pssSession, string strCommand)
        {
            string[] astrParts = strCommand.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            string strArg = astrParts.Length > 1 ? astrParts[1].Trim() : null;

            switch (astrParts[0])
            {
                case "ping": pssSession.Ping(); return "ok";
                case "get-stocktake-id": return pssSession.GetStocktakeID().ToString();
                case "set-stocktake-id": pssSession.SetStocktakeID(Guid.Parse(strArg)); return "ok";
                case "upload-stock-items": return pssSession.UploadStockItems(strArg) + " stock items";
                case "upload-stock-codes": return pssSession.UploadStockCodes(strArg) + " stock codes";
                case "upload-products": return pssSession.UploadProducts(strArg) + " products";
                case "upload-barcodes": return pssSession.UploadBarcodes(strArg) + " barcodes";
                case "scan-count": return pssSession.GetStockScanCount().ToString();
                case "download-stock-levels": return pssSession.DownloadStockLevels(strArg) + " stock levels";
                case "clear-stock-levels": pssSession.ClearStockLevels(); return "ok";
                case "download-database": return pssSession.DownloadDatabase(strArg) + " bytes";
                case "upload-database": pssSession.UploadDatabase(strArg); return "ok";
                case "download-config": pssSession.DownloadConfiguration(strArg); return "ok";
                case "upload-config": pssSession.UploadConfiguration(strArg); return "ok";
                case "get-product-timestamp": return pssSession.GetProductDataTimestamp().ToString("o", CultureInfo.InvariantCulture);
                case "set-product-timestamp": pssSession.SetProductDataTimestamp(DateTime.Parse(strArg, CultureInfo.InvariantCulture)); return "ok";
                case "exit-sync": return pssSession.ExitSync();
                case "shelf-exit": pssSession.ShelfExitSync(); return "ok";
                case "kill": pssSession.KillApplication(); return "ok";
                default: throw new InvalidDataException("unknown command '" + astrParts[0] + "'\n" + USAGE);
            }
        }
    }
}
