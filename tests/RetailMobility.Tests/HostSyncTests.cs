using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using RetailMobility.Databases.Models;
using RetailMobility.Helpers;
using SkiaSharp;
using SyncClient;
using Xunit;

namespace RetailMobility.Tests
{
    /// <summary>
    /// The back-office PC stand-in syncing with the app running on the host, over loopback.
    /// </summary>
    [Collection("Host")]
    public class HostSyncTests
    {
        /// <summary>
        /// Discover sends to this endpoint and returns null when nothing replies within the
        /// timeout.
        /// </summary>
        private static readonly IPEndPoint DiscoveryPort = new IPEndPoint(IPAddress.Loopback, 21568);

        private static string WriteFile(HostSession hsSession, string strName, string strText)
        {
            // Files go in the session's data folder, which Dispose deletes.
            string strFile = Path.Combine(hsSession.DataFolder, strName);
            File.WriteAllText(strFile, strText);
            return strFile;
        }

        /// <summary>
        /// Three items. The quoted "Red widget, large" checks that a comma inside quotes stays part
        /// of the description.
        /// </summary>
        private static string StockItemsCsv(HostSession hsSession) => WriteFile(hsSession, "items.csv",
            "ItemID,Code,Description,Price,IsPromotion\n1,1001,Blue widget,3.50,true\n2,1002,\"Red widget, large\",4.25,false\n3,1003,Green widget,1.00,false\n");

        /// <summary>
        /// Maps barcodes ...002 and ...003 to items 2 and 3.
        /// </summary>
        private static string StockCodesCsv(HostSession hsSession) => WriteFile(hsSession, "codes.csv", "CodeID,ItemID,Code\n10,2,9300000000002\n11,3,9300000000003\n");

        private static PcSyncSession Connect(bool blnCompressed = false, int intBatch = 100)
        {
            // New sessions send uncompressed, 100 rows per batch, unless told otherwise.
            PcSyncSession pssSession = PcSyncSession.Connect("127.0.0.1", 10000);
            pssSession.Compressed = blnCompressed;
            pssSession.BatchSize = intBatch;
            return pssSession;
        }

        /// <summary>
        /// Counts stock on the Stocktake screen: user ann, location 12, the codes and quantities given.
        /// </summary>
        private static void Count(HostSession hsSession, params (string strCode, string strQuantity)[] atplCounts)
        {
            hsSession.Tap("button: Stocktake");
            hsSession.Type("entry", "ann");
            hsSession.Type("entry", "12", 2);
            foreach (var tplCount in atplCounts)
            {
                hsSession.Type("entry", tplCount.strCode, 3);
                hsSession.Type("entry", tplCount.strQuantity, 4);
            }
            // Back returns to the main page so its upload badge can be checked.
            hsSession.Run("back");
        }

        [Fact]
        public void PingAndStocktakeIdAreKeptInTheConfigTable()
        {
            using (var hsSession = new HostSession())
            {
                Guid gFirst = Guid.NewGuid(), gSecond = Guid.NewGuid();
                using (PcSyncSession pssPc = Connect())
                {
                    pssPc.Ping();
                    // A fresh configuration has no stocktake, so the ID is Guid.Empty.
                    Assert.Equal(Guid.Empty, pssPc.GetStocktakeID());
                    pssPc.SetStocktakeID(gFirst);
                    Assert.Equal(gFirst, pssPc.GetStocktakeID());
                    pssPc.SetStocktakeID(gSecond);
                    Assert.Equal(gSecond, pssPc.GetStocktakeID());
                }

                // After a restart the second ID is still there, so each set is stored, not kept in
                // memory.
                hsSession.Restart();
                using (PcSyncSession pssPc = Connect())
                    Assert.Equal(gSecond, pssPc.GetStocktakeID());
                Assert.Contains("stocktake=" + gSecond, PcSyncSession.Discover(DiscoveryPort, 3000));
            }
        }

        [Fact]
        public void UploadedStockItemsAndCodesAreFoundOnTheStocktakeScreen()
        {
            using (var hsSession = new HostSession())
            {
                // Item 99 is not in the CSV; the check below shows the upload replaces the whole
                // table.
                App.Database.InsertStockItem(new DBStockItems(99, "9999", "Old item", 1M, false)).Wait();
                using (PcSyncSession pssPc = Connect())
                {
                    Assert.Equal(3, pssPc.UploadStockItems(StockItemsCsv(hsSession)));
                    pssPc.Compressed = true;
                    // Compression and batch size can change mid-session: the two codes go
                    // compressed, one per batch.
                    pssPc.BatchSize = 1;
                    Assert.Equal(2, pssPc.UploadStockCodes(StockCodesCsv(hsSession)));
                }

                Assert.Equal(new[] { 1, 2, 3 }, App.Database.GetStockItems().Result.Select(i => i.ItemID).OrderBy(i => i));
                hsSession.Tap("button: Stocktake");
                hsSession.Type("entry", "ann");
                hsSession.Type("entry", "12", 2);
                // Barcode ...003 reaches item 3 only through the uploaded code table.
                Assert.Contains("Green widget", hsSession.Run("scan 9300000000003"));
                hsSession.Type("entry", "1", 4);
                // The quoted description arrived whole.
                Assert.Contains("Red widget, large", hsSession.Type("entry", "1002", 3));
            }
        }

        [Fact]
        public void CountedLevelsDownloadInBatchesAndClearTheBadge()
        {
            using (var hsSession = new HostSession())
            {
                using (PcSyncSession pssPc = Connect())
                    pssPc.UploadStockItems(StockItemsCsv(hsSession));
                // Logs counts of 5, 2 and 7 at location 12, all not yet uploaded.
                Count(hsSession, ("1001", "5"), ("1002", "2"), ("1003", "7"));
                Assert.Contains("toolbar: Upload Required", hsSession.Screen);

                string strCsv = Path.Combine(hsSession.DataFolder, "levels.csv");
                // Batches of 2 send the three levels as 2 + 1.
                using (PcSyncSession pssPc = Connect(true, 2))
                {
                    Assert.Equal(3, pssPc.GetStockScanCount());
                    Assert.Equal(3, pssPc.DownloadStockLevels(strCsv));
                }
                string[] astrLines = File.ReadAllLines(strCsv);
                // One header line plus one line per level, in the order counted.
                Assert.Equal(4, astrLines.Length);
                Assert.Contains(",ann,1,12,5,", astrLines[1]);
                Assert.Contains(",ann,3,12,7,", astrLines[3]);
                // The download marks levels uploaded in the background, so the test waits for the
                // main page to redraw.
                hsSession.WaitFor("Stock Management");
                // An empty command only re-reads the screen.
                Assert.DoesNotContain("Upload Required", hsSession.Run(""));
                Assert.All(App.Database.GetStockLevels().Result, l => Assert.True(l.Uploaded));

                using (PcSyncSession pssPc = Connect())
                {
                    // Uploaded levels are still sent on a second download; only ClearStockLevels
                    // removes them.
                    Assert.Equal(3, pssPc.DownloadStockLevels(strCsv));
                    pssPc.ClearStockLevels();
                    Assert.Equal(0, pssPc.GetStockScanCount());
                }
            }
        }

        [Fact]
        public void DatabaseDownloadsAndUploadReplacesTheData()
        {
            using (var hsSession = new HostSession())
            {
                Guid gStocktake = Guid.NewGuid();
                string strPlain = Path.Combine(hsSession.DataFolder, "plain.db3");
                string strPacked = Path.Combine(hsSession.DataFolder, "packed.db3");
                using (PcSyncSession pssPc = Connect())
                {
                    pssPc.UploadStockItems(StockItemsCsv(hsSession));
                    pssPc.SetStocktakeID(gStocktake);
                    pssPc.DownloadDatabase(strPlain);
                    pssPc.Compressed = true;
                    pssPc.DownloadDatabase(strPacked);
                }
                // Compression applies only to the transfer: both saved files have the same bytes.
                Assert.Equal(File.ReadAllBytes(strPlain), File.ReadAllBytes(strPacked));

                using (PcSyncSession pssPc = Connect(true))
                {
                    pssPc.SetStocktakeID(Guid.NewGuid());
                    // A header-only CSV empties the items, so the restore below has something to
                    // bring back.
                    pssPc.UploadStockItems(WriteFile(hsSession, "none.csv", "ItemID,Code,Description,Price,IsPromotion\n"));
                    pssPc.UploadDatabase(strPacked);
                    // The uploaded database carries its own configuration, so the stocktake ID
                    // returns to the one it held.
                    Assert.Equal(gStocktake, pssPc.GetStocktakeID());
                }
                Assert.Equal(3, App.Database.GetStockItems().Result.Count);
                Assert.Contains("stocktake=" + gStocktake, PcSyncSession.Discover(DiscoveryPort, 3000));
            }
        }

        [Fact]
        public void UploadedProductsAndBarcodesShowOnLabelPrinting()
        {
            using (var hsSession = new HostSession())
            {
                string strProducts = WriteFile(hsSession, "products.csv", "ProductCode,Description,StandardPrice,Condition,PriceFlag,CurrentPrice,PromoEndDate,InfoFlags\n" +
                    "P100,Blue widget deluxe,12.95,N,S,9.95,2026-12-31,*\nP200,Green gadget,5.00,U,,,,\n");
                string strBarcodes = WriteFile(hsSession, "barcodes.csv", "Barcode,ProductCode\n9300000000001,P100\n");
                // Products not in the upload must disappear, as the search page check shows.
                App.Database.InsertProduct(new DBProduct { ProductCode = "OLD", Description = "Old product" }).Wait();
                App.Database.InsertProduct(new DBProduct("P100", "Blue widget", 11.00M, "N", "S", null, null, "*")).Wait();

                // Label Printing is open through the upload and looks up what was uploaded.
                hsSession.Tap("button: Label Printing");
                // Before the upload, P100 has the older 11.00 price.
                Assert.Contains("$11.00", hsSession.Type("entry", "P100"));
                using (PcSyncSession pssPc = Connect(true, 1))
                {
                    // One row per batch, compressed.
                    Assert.Equal(2, pssPc.UploadProducts(strProducts));
                    Assert.Equal(1, pssPc.UploadBarcodes(strBarcodes));
                }
                // The open page refreshes after the upload; Print without "(disabled)" shows a
                // product is loaded.
                hsSession.WaitFor("button: Print\n");

                // This barcode exists only after the barcode upload.
                string strScreen = hsSession.Run("scan 9300000000001").Replace("\r", string.Empty);
                Assert.Contains("PLU:\nP100\nDesc:\nBlue widget deluxe\nCond:\nN\nStd $:\n$12.95\nCur $:\n$9.95\nPrice Flag:\nS\nP End:\n31/12/2026\nFlags:\n*", strScreen);
                hsSession.Tap("button: ...");
                Assert.Contains("row: P200 | Green gadget", hsSession.Screen);
                Assert.DoesNotContain("Old product", hsSession.Screen);
            }
        }

        [Fact]
        public void ConfigurationUploadChangesSettingsAndPreview()
        {
            using (var hsSession = new HostSession())
            {
                App.Database.InsertProduct(new DBProduct("P100", "Blue widget deluxe", 12.95M, "N", "S", null, null, "*")).Wait();
                hsSession.Tap("button: Label Printing");
                hsSession.Type("entry", "P100");

                string strConfig = Path.Combine(hsSession.DataFolder, "config.xml");
                using (PcSyncSession pssPc = Connect())
                {
                    pssPc.DownloadConfiguration(strConfig);
                    string strXml = File.ReadAllText(strConfig);
                    Assert.Contains("<DeviceName>RetailMobility</DeviceName>", strXml);
                    // Three values are changed in the XML: name, printer language ZPL to Raster,
                    // and label width 400 to 320 dots.
                    File.WriteAllText(strConfig, strXml.Replace("<DeviceName>RetailMobility</DeviceName>", "<DeviceName>Aisle 3</DeviceName>")
                        .Replace("<LabelPrinterLanguage>ZPL</LabelPrinterLanguage>", "<LabelPrinterLanguage>Raster</LabelPrinterLanguage>")
                        .Replace("<LabelWidthDots>400</LabelWidthDots>", "<LabelWidthDots>320</LabelWidthDots>"));
                    pssPc.UploadConfiguration(strConfig);

                    // The product timestamp is stored and returned unchanged.
                    var dtStamp = new DateTime(2026, 12, 1, 10, 0, 0);
                    pssPc.SetProductDataTimestamp(dtStamp);
                    Assert.Equal(dtStamp, pssPc.GetProductDataTimestamp());
                }

                // WaitFor returns every screen it read joined together, so Last picks the newest
                // preview.
                string strImage = hsSession.WaitFor("image: ").Split('\n').Last(l => l.StartsWith("image: ")).Substring(7).Trim();
                using (SKBitmap bPreview = SKBitmap.Decode(strImage))
                    Assert.Equal(320, bPreview.Width);

                hsSession.Run("back");
                hsSession.Tap("button: System");
                string strScreen = hsSession.Tap("button: Settings").Replace("\r", string.Empty);
                // "Raster" shows as "Brother Raster".
                Assert.Contains("Device Name:\nAisle 3\nPrinter Language:\nBrother Raster", strScreen);
                Assert.Contains("name=Aisle 3", PcSyncSession.Discover(DiscoveryPort, 3000));
            }
        }

        [Fact]
        public void SyncBusiesThePageAndEndsWhenThePcLeaves()
        {
            using (var hsSession = new HostSession())
            {
                // A count whose item the PC has yet to send: the history has no row for it.
                App.Database.InsertStockItem(new DBStockItems(2, "1002", "Red widget", 4.25M, false)).Wait();
                // This count is for ItemID 1, which is not stored yet, so the history has no row
                // for it.
                App.Database.InsertStockLevel(new DBStockLevels(Guid.NewGuid(), "ann", 1, 12, 5, DateTime.UtcNow)).Wait();
                App.Database.InsertStockLevel(new DBStockLevels(Guid.NewGuid(), "ann", 2, 12, 1, DateTime.UtcNow)).Wait();
                hsSession.Tap("button: Stocktake History");
                Assert.DoesNotContain("row: 1001", hsSession.Screen);

                using (PcSyncSession pssPc = Connect())
                {
                    pssPc.UploadStockItems(StockItemsCsv(hsSession));
                    // The status text shows while the PC is connected.
                    hsSession.WaitFor("Download complete");
                    Assert.Contains("row: 1002 | Red widget | 12 | 1 (disabled)", hsSession.Screen);
                    // While a sync is active, discovery does not answer.
                    Assert.Null(PcSyncSession.Discover(DiscoveryPort, 1000));
                    Assert.True(Globals.SyncServer.IsActive);
                }

                // The PC just disconnecting ends the exchange; discovery answers again.
                hsSession.WaitFor("row: 1001 | Blue widget | 12 | 5");
                Assert.DoesNotContain("Download complete", hsSession.Screen);
                Assert.DoesNotContain("(disabled)", hsSession.Screen);
                Assert.False(Globals.SyncServer.IsActive);
                Assert.NotNull(PcSyncSession.Discover(DiscoveryPort, 3000));

                // Discovery keeps quiet while the Stocktake screen loads its lists.
                Globals.Discovery.ListsAvailable = false;
                // Discovery stays silent while ListsAvailable is false. The flag is reset next
                // because Globals is shared with later tests.
                Assert.Null(PcSyncSession.Discover(DiscoveryPort, 1000));
                Globals.Discovery.ListsAvailable = true;

                // A page hidden while a sync runs is usable again when it shows after the sync.
                hsSession.Run("back");
                // A ping alone starts a sync, which disables the main page's buttons.
                using (PcSyncSession pssPc = Connect())
                {
                    pssPc.Ping();
                    hsSession.WaitFor("button: Stocktake (disabled)");
                    // The sync page covers the main page while the sync is still running.
                    hsSession.Tap("toolbar: Bluetooth Sync");
                }
                // Waits, with no time limit, until the disconnect ends the sync.
                while (Globals.SyncServer.IsActive)
                    Thread.Sleep(100);
                Assert.DoesNotContain("(disabled)", hsSession.Run("back"));

                using (PcSyncSession pssPc = Connect())
                {
                    // ExitSync ends the exchange: the device closes the connection.
                    Assert.Equal("ExitSync", pssPc.ExitSync());
                    // After ExitSync the device has closed the socket, so the next ping fails.
                    Assert.Throws<IOException>(() => pssPc.Ping());
                }
                using (PcSyncSession pssPc = Connect())
                    pssPc.KillApplication();
                hsSession.WaitFor("app closed");
                // KillApplication closes the app, which the session reports as HasQuit.
                Assert.True(hsSession.Device.HasQuit);
            }
        }
    }
}
