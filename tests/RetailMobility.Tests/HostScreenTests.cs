/*
 * Drives the app running on the host through HostSession, as a user would, and checks what each
 * screen shows. Each test seeds App.Database directly, then taps, types, scans and presses back by
 * command. It asserts on the screen text the device returns, and sometimes on the database
 * afterwards. Screen items are found by the start of their text, and HostSession.Item turns that
 * into the item's [n] number, so asserts that quote "[n]" depend on the order of items on the
 * screen. Every test runs in the "Host" collection, one at a time, because the app state is
 * static.
 */
using System;
using System.IO;
using System.Linq;
using RetailMobility.Databases.Models;
using RetailMobility.Helpers;
using SkiaSharp;
using Xunit;

namespace RetailMobility.Tests
{
    /// <summary>
    /// Each screen's job, through the host device as a user works it.
    /// </summary>
    [Collection("Host")]
    public class HostScreenTests
    {
        /// <summary>
        /// Seeds two stock items (ItemID, code, description, price, promotion) and one stock code.
        /// Code row 10 maps barcode 9300000000002 to ItemID 2, so scanning that barcode finds "Red
        /// widget". Wait() blocks until each row is stored, before any screen reads it.
        /// </summary>
        private static void AddStock()
        {
            App.Database.InsertStockItem(new DBStockItems(1, "1001", "Blue widget", 3.50M, true)).Wait();
            App.Database.InsertStockItem(new DBStockItems(2, "1002", "Red widget", 4.25M, false)).Wait();
            App.Database.InsertStockCodes(new DBStockCodes(10, 2, "9300000000002")).Wait();
        }

        /// <summary>
        /// Seeds two products and two barcodes. P200 leaves its price flag, current price, end date
        /// and flags empty. The second barcode points at P999, which has no product, so looking it
        /// up yields "PLU not found".
        /// </summary>
        private static void AddProducts()
        {
            App.Database.InsertProduct(new DBProduct("P100", "Blue widget deluxe", 12.95M, "N", "S", 9.95M, new DateTime(2026, 12, 31), "*")).Wait();
            App.Database.InsertProduct(new DBProduct("P200", "Green gadget", 5.00M, "U", string.Empty, null, null, string.Empty)).Wait();
            App.Database.InsertBarcode(new DBBarcode("9300000000001", "P100")).Wait();
            App.Database.InsertBarcode(new DBBarcode("9300000000009", "P999")).Wait();
        }

        [Fact]
        public void MainPageShowsTabsToolbarAndUploadBadge()
        {
            using (var hsSession = new HostSession())
            {
                // The first item is the Bluetooth Sync toolbar, and with no stock levels there is
                // no upload badge.
                string strScreen = hsSession.Screen;
                Assert.Contains("[1] toolbar: Bluetooth Sync", strScreen);
                Assert.DoesNotContain("Upload Required", strScreen);
                // Item fails with the whole screen text if a button is missing, so this loop
                // checks that all three exist.
                foreach (string strButton in new[] { "button: Stocktake", "button: Stocktake History", "button: Label Printing" })
                    hsSession.Item(strButton);

                // Settings is reached through the System page.
                hsSession.Tap("button: System");
                hsSession.Tap("button: Settings");
                Assert.StartsWith("== Settings ==", hsSession.Screen);

                // A count not yet uploaded raises the badge when the main page shows again.
                var slLevel = new DBStockLevels(Guid.NewGuid(), "ann", 1, 12, 5, DateTime.UtcNow);
                // Level arguments are (LevelID, user, ItemID, location, count, time). Uploaded is
                // left false, which is what the badge counts.
                App.Database.InsertStockLevel(slLevel).Wait();
                // The level is stored while Settings covers the main page. The badge appears only
                // once back brings the main page up again.
                Assert.Contains("toolbar: Upload Required", hsSession.Run("back"));

                slLevel.Uploaded = true;
                // The badge clears only on the next showing of the main page, so the test visits
                // Stocktake History on the Stock page and comes back.
                App.Database.UpdateAllStockLevels(new[] { slLevel }.ToList()).Wait();
                hsSession.Tap("button: Stock");
                hsSession.Tap("button: Stocktake History");
                Assert.DoesNotContain("Upload Required", hsSession.Run("back"));

                // Back on the first page closes the app, as Android's back key does.
                Assert.Contains("app closed", hsSession.Run("back"));
            }
        }

        [Fact]
        public void StocktakeLogsCountsInEntryOrder()
        {
            using (var hsSession = new HostSession())
            {
                AddStock();
                hsSession.Tap("button: Stocktake");
                // The entries are user, location, code and quantity. Each stays disabled until the
                // one before it is filled.
                Assert.Contains("entry: \"\" (disabled)", hsSession.Screen);

                hsSession.Type("entry", "ann");
                // Entering a user moves focus to the location entry, item [2].
                Assert.Contains("[2] entry: \"\" (focused)", hsSession.Screen);
                hsSession.Type("entry", "12", 2);
                // The occurrence argument picks the entry: 2 is location, 3 is code, 4 is
                // quantity.
                hsSession.Type("entry", "1001", 3);
                Assert.Contains("Blue widget", hsSession.Screen);
                // Item 1 is a promotion, shown as a lone "P" line. Removing \r lets the check pass
                // with either line ending.
                Assert.Contains("\nP\n", hsSession.Screen.Replace("\r", string.Empty));
                hsSession.Type("entry", "5", 4);
                // Logging a quantity adds a row of code, description, location and count. The
                // newest row takes [5], the first row after the entries.
                Assert.Contains("[5] row: 1001 | Blue widget | 12 | 5", hsSession.Screen);
                // After logging, the quantity entry is empty and disabled again until another code
                // is entered.
                Assert.Contains("[4] entry: \"\" (focused) (disabled)", hsSession.Screen);

                // A scan fills the code; the stock codes table maps it to its item.
                hsSession.Run("scan 9300000000002");
                // The scanned barcode goes through stock code row 10 to ItemID 2.
                Assert.Contains("Red widget", hsSession.Screen);
                hsSession.Type("entry", "2", 4);
                Assert.Contains("[5] row: 1002 | Red widget | 12 | 2", hsSession.Screen);

                // Counted in this location sums the earlier counts there.
                hsSession.Type("entry", "1001", 3);
                // For item 1001 at location 12 there is one earlier count, so the total is 5.
                Assert.Contains("Counted in this location:\n5\n", hsSession.Screen.Replace("\r", string.Empty));
                // Each loop logs 1 and then re-enters 1001 so the label refreshes: 5 + 7 × 1 = 12.
                for (int intCount = 0; intCount < 7; intCount++)
                {
                    hsSession.Type("entry", "1", 4);
                    hsSession.Type("entry", "1001", 3);
                }
                Assert.Contains("Counted in this location:\n12\n", hsSession.Screen.Replace("\r", string.Empty));
                // Nine counts exist by now (5, 2 and seven of 1), but the screen is expected to
                // list seven rows, while the database check below finds all nine.
                Assert.Equal(7, hsSession.Screen.Split('\n').Count(l => l.Contains("] row: ")));

                // An item not yet counted in a location shows no count, not the last item's.
                hsSession.Type("entry", "13", 2);
                hsSession.Type("entry", "1002", 3);
                Assert.Contains("Red widget", hsSession.Screen);
                // "Qty:" right after the label means no number was shown between them.
                Assert.Contains("Counted in this location:\nQty:", hsSession.Screen.Replace("\r", string.Empty));

                var lstLevels = App.Database.GetStockLevels().Result;
                // Each count is its own row with a distinct LevelID; repeats of the same item and
                // location are not merged.
                Assert.Equal(9, lstLevels.Count);
                Assert.Equal(9, lstLevels.Select(l => l.LevelID).Distinct().Count());
                Assert.All(lstLevels, l => Assert.Equal("ann", l.User));
                Assert.Contains("toolbar: Upload Required", hsSession.Run("back"));
            }
        }

        [Fact]
        public void StocktakeMistakesAlertAndKeepTheEntryOrder()
        {
            using (var hsSession = new HostSession())
            {
                AddStock();
                hsSession.Tap("button: Stocktake");

                // A blank user raises an alert and leaves the location entry disabled.
                Assert.Contains("alert: Invalid User: User field can not be blank.", hsSession.Type("entry", ""));
                Assert.Contains("[2] entry: \"\" (disabled)", hsSession.Screen);

                hsSession.Type("entry", "ann");
                Assert.Contains("alert: Invalid Location: Location field must be numeric", hsSession.Type("entry", "ab", 2));
                Assert.Contains("[3] entry: \"\" (disabled)", hsSession.Screen);

                hsSession.Type("entry", "12", 2);
                // 4242 matches neither an item code nor a stock code.
                Assert.Contains("alert: Invalid Code: Item '4242' not found in stocktake list.", hsSession.Type("entry", "4242", 3));
                Assert.Contains("[4] entry: \"\" (disabled)", hsSession.Screen);

                hsSession.Type("entry", "1001", 3);
                Assert.Contains("alert: Invalid Quantity: Quantity field can not be blank.", hsSession.Type("entry", "", 4));
                Assert.Contains("alert: Invalid Quantity: Please enter a valid quantity.", hsSession.Type("entry", "lots", 4));

                // "key" puts text in the quantity entry without submitting it, unlike "type".
                hsSession.Run("key " + hsSession.Item("entry", 4) + " 3");
                // A scan while a quantity is pending is refused: the screen keeps Blue widget
                // instead of switching to the scanned Red widget.
                Assert.Contains("alert: Entry not complete: Quantity is not blank.", hsSession.Run("scan 9300000000002"));
                Assert.Contains("Blue widget", hsSession.Screen);
                // None of the rejected inputs above stored a level.
                Assert.Empty(App.Database.GetStockLevels().Result);
            }
        }

        [Fact]
        public void StocktakeHistoryEditsACountInItsPopup()
        {
            using (var hsSession = new HostSession())
            {
                AddStock();
                // This count is five minutes older and already uploaded.
                App.Database.InsertStockLevel(new DBStockLevels(Guid.NewGuid(), "ann", 1, 12, 5, DateTime.UtcNow.AddMinutes(-5)) { Uploaded = true }).Wait();
                App.Database.InsertStockLevel(new DBStockLevels(Guid.NewGuid(), "ann", 2, 14, 3, DateTime.UtcNow)).Wait();
                App.Database.InsertStockLevel(new DBStockLevels(Guid.NewGuid(), "bob", 1, 15, 1, DateTime.UtcNow)).Wait();

                hsSession.Tap("button: Stocktake History");
                string[] astrRows = hsSession.Screen.Split('\n').Where(l => l.Contains("] row: ")).ToArray();
                // Rows list every user's counts, newest first. The ItemID is shown as the item's
                // code, so ItemID 1 appears as 1001.
                Assert.Equal(new[] { "1001 | Blue widget | 15 | 1", "1002 | Red widget | 14 | 3", "1001 | Blue widget | 12 | 5" },
                             astrRows.Select(l => l.Substring(l.IndexOf("row: ") + 5).Trim()).ToArray());

                hsSession.Tap("row: 1001 | Blue widget | 12 | 5");
                string strPopup = hsSession.Screen.Replace("\r", string.Empty);
                Assert.Contains("Edit Scan", strPopup);
                // In the popup, rows take [1] to [3], so location is entry [4] and quantity entry
                // [5].
                Assert.Contains("Location:\n[4] entry: \"12\"", strPopup);
                // A price of 3.50 shows as "3.5", followed by the promotion "P".
                Assert.Contains("Description:\nBlue widget\nPrice:\n3.5 P\nQuantity:\n[5] entry: \"5\"", strPopup);

                // Both outputs are joined, so the alert may come from either the key command or
                // the Update tap.
                Assert.Contains("alert: Edit Scan: Please enter a valid quantity.", hsSession.Run("key 5 x") + hsSession.Tap("button: Update"));
                // The quantity is made valid again so that the next alert can only come from the
                // location.
                hsSession.Run("key 5 7");
                Assert.Contains("alert: Edit Scan: Please enter a valid location", hsSession.Run("key 4 y") + hsSession.Tap("button: Update"));
                hsSession.Run("key 4 16");
                hsSession.Tap("button: Update");
                Assert.DoesNotContain("Edit Scan", hsSession.Screen);
                Assert.Contains("row: 1001 | Blue widget | 16 | 7", hsSession.Screen);

                // The edited row is found by its new location.
                DBStockLevels slEdited = App.Database.GetStockLevels().Result.Single(l => l.Location == 16);
                Assert.Equal(7, slEdited.Count);
                // Editing clears Uploaded, so the count goes out again on the next upload.
                Assert.False(slEdited.Uploaded);

                // Tap matches on the start of the text, so "row: 1002" finds the full row.
                hsSession.Tap("row: 1002");
                hsSession.Run("key 5 99");
                // Cancel discards the typed 99; the row keeps count 3.
                hsSession.Tap("button: Cancel");
                Assert.DoesNotContain("Edit Scan", hsSession.Screen);
                Assert.Contains("row: 1002 | Red widget | 14 | 3", hsSession.Screen);
            }
        }

        [Fact]
        public void LabelPrintingLooksUpCodesAndPreviewsTheLabel()
        {
            using (var hsSession = new HostSession())
            {
                AddProducts();
                hsSession.Tap("button: Label Printing");
                // Print stays disabled until a product is found.
                Assert.Contains("button: Print (disabled)", hsSession.Screen);

                // The barcode resolves to PLU P100, whose fields fill the screen. Prices show with
                // "$" and two decimals.
                string strScreen = hsSession.Type("entry", "9300000000001").Replace("\r", string.Empty);
                Assert.Contains("Barcode:\n9300000000001\nPLU:\nP100\nDesc:\nBlue widget deluxe\nCond:\nN\nStd $:\n$12.95\nCur $:\n$9.95", strScreen);
                Assert.Contains("beep: success", strScreen);
                // "[3] button: Print" followed directly by a newline means no "(disabled)" mark.
                Assert.Matches(@"\[3\] button: Print\n", strScreen);
                // The image line holds the path of the rendered preview file, which SkiaSharp
                // loads to check its size in dots.
                string strImage = strScreen.Split('\n').Single(l => l.StartsWith("image: ")).Substring(7);
                using (SKBitmap bPreview = SKBitmap.Decode(strImage))
                {
                    Assert.Equal(AppSettings.LabelWidthDots, bPreview.Width);
                    Assert.Equal(AppSettings.LabelHeightDots, bPreview.Height);
                }

                // A scanned PLU finds the product directly.
                Assert.Contains("Green gadget", hsSession.Run("scan P200"));
                // "zzz" is neither a barcode nor a PLU.
                strScreen = hsSession.Type("entry", "zzz");
                Assert.Contains("alert: Not Found: Item not found.", strScreen);
                Assert.Contains("button: Print (disabled)", strScreen);
                // This barcode exists, but its P999 product does not, so the preview is cleared
                // and Print is disabled.
                strScreen = hsSession.Type("entry", "9300000000009");
                Assert.Contains("alert: Not Found: PLU not found.", strScreen);
                Assert.Contains("image: (none)", strScreen);
                Assert.Contains("button: Print (disabled)", strScreen);

                // The search page lists every product, filters by description in any case, and
                // hands the tapped product back.
                hsSession.Tap("button: ...");
                Assert.Contains("row: P100 | Blue widget deluxe", hsSession.Screen);
                Assert.Contains("row: P200 | Green gadget", hsSession.Screen);
                // "GADGET" still matches "Green gadget", so the filter ignores case.
                hsSession.Type("entry", "GADGET");
                Assert.DoesNotContain("P100", hsSession.Screen);
                Assert.Contains("== Label Printing ==", hsSession.Tap("row: P200"));
                // Condition, price flag and flags show again after the unknown codes.
                Assert.Contains("PLU:\nP200\nDesc:\nGreen gadget\nCond:\nU", hsSession.Screen.Replace("\r", string.Empty));

                // With Disable Print Button on, a found product leaves Print disabled.
                AppSettings.IsDisablePrintButton = true;
                // P100 is found, but Print stays disabled because of the setting. The end date
                // shows as day/month/year.
                strScreen = hsSession.Type("entry", "P100");
                Assert.Contains("button: Print (disabled)", strScreen);
                Assert.Contains("Price Flag:\nS\nP End:\n31/12/2026\nFlags:\n*", strScreen.Replace("\r", string.Empty));
            }
        }

        [Fact]
        public void SettingsShowTheDeviceAndKeepEachChange()
        {
            using (var hsSession = new HostSession())
            {
                // The MAC is set before Settings opens so the page shows it.
                AppSettings.LabelPrinterMac = "00:11:22:33:44:55";
                hsSession.Tap("button: System");
                string strScreen = hsSession.Tap("button: Settings").Replace("\r", string.Empty);
                Assert.Contains("Device ID:\n" + AppSettings.DeviceID + "\nDevice Name:\nRetailMobility\nPrinter Language:\nZebra Prnter Language\nPrinter MAC Address:\n00:11:22:33:44:55", strScreen);

                // The first switch that is off is Disable Print Button; toggle addresses it by
                // item number.
                hsSession.Run("toggle " + hsSession.Item("switch: off"));
                Assert.True(AppSettings.IsDisablePrintButton);
                Assert.Contains("Print Desc:\n[3] switch: on", hsSession.Screen.Replace("\r", string.Empty));
                // Switch 3 is Print Desc, which starts on.
                hsSession.Run("toggle 3");
                Assert.False(AppSettings.IsPrintDesc);
                // The only entry on Settings is max packet size.
                hsSession.Type("entry", "128");
                Assert.Equal(128, AppSettings.MaxPacketSize);
                Guid gDeviceID = AppSettings.DeviceID;

                // Restart disposes the device and starts a new one on the same data folder.
                hsSession.Restart();
                Assert.True(AppSettings.IsDisablePrintButton);
                Assert.False(AppSettings.IsPrintDesc);
                Assert.Equal(128, AppSettings.MaxPacketSize);
                // The device ID is read back from storage, not made anew on start.
                Assert.Equal(gDeviceID, AppSettings.DeviceID);
                hsSession.Tap("button: System");
                strScreen = hsSession.Tap("button: Settings").Replace("\r", string.Empty);
                Assert.Contains("Disable Print Button:\n[1] switch: on\nPrint Barcode:\n[2] switch: on\nPrint Desc:\n[3] switch: off", strScreen);
                Assert.Contains("entry: \"128\"", strScreen);

                // Stack Trace Logs opens from the Settings page.
                Assert.StartsWith("== Stack Trace ==", hsSession.Tap("button: Stack Trace Logs"));
            }
        }

        [Fact]
        public void StackTraceLogsListRecentErrorsAndShowTheirText()
        {
            using (var hsSession = new HostSession())
            {
                // DateTime.Now is local time. The row text below uses the default DateTime
                // formatting, so the expected text follows the current culture.
                DateTime dtRecent = DateTime.Now.AddDays(-1);
                App.Database.InsertStackTraceLog(new DBStackTraceLog { Description = "recent trace", Timestamp = dtRecent });
                // A log 31 days old is outside the range the page lists.
                App.Database.InsertStackTraceLog(new DBStackTraceLog { Description = "old trace", Timestamp = DateTime.Now.AddDays(-31) });

                hsSession.Tap("button: System");
                hsSession.Tap("button: Settings");
                string strScreen = hsSession.Tap("button: Stack Trace Logs");
                Assert.Contains("row: " + dtRecent + " | recent trace", strScreen);
                Assert.DoesNotContain("old trace", strScreen);
                // Only one log remains in the database, so opening the page deletes the old one
                // rather than just hiding it.
                Assert.Single(App.Database.GetStackTraceLog().Result);

                // Tapping the first row shows the log's description in an alert with an Ok button.
                Assert.Contains("alert: Log: recent trace [Ok]", hsSession.Tap("row: "));
            }
        }
    }
}
