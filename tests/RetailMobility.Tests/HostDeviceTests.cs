/*
 * Drives the app on the host through HostSession, whose Tap, Run, Type and WaitFor return screen
 * text made of lines such as "row:", "alert:" and "toolbar:", and checks Bluetooth sync, update
 * checks and exiting against that text. Pairing is faked by writing PairedDevices.txt with an
 * address, a display name and a loopback port, and the test plays the far side itself with a
 * TcpListener or HttpListener on a free port. AppSettings, App.Database and Globals are reached as
 * statics, and the shared "Host" collection keeps xUnit from running these tests at the same time
 * as one another.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using RetailMobility.Databases.Models;
using RetailMobility.Helpers;
using SyncClient;
using Xunit;

namespace RetailMobility.Tests
{
    /// <summary>
    /// Bluetooth sync, updates and closing the app, through the host device.
    /// </summary>
    [Collection("Host")]
    public class HostDeviceTests
    {
        /// <summary>
        /// The paired PC's address; the sync page lists it after the device name, as "Back office
        /// PC - 11:22:33:44:55:66".
        /// </summary>
        private const string PC = "11:22:33:44:55:66";

        private static void Pair(HostSession hsSession, int intPort)
        {
            // Overwrites the whole file with one line, so each call replaces the earlier pairing;
            // the second half of the sync test relies on this to swap in a closed port.
            File.WriteAllText(Path.Combine(hsSession.DataFolder, "PairedDevices.txt"), PC + ",Back office PC," + intPort + "\n");
        }

        [Fact]
        public void BluetoothSyncRunsTheSyncProtocolWithThePairedPc()
        {
            using (var hsSession = new HostSession())
            {
                // Before any pairing file exists the device list has no rows.
                Assert.DoesNotContain("row:", hsSession.Tap("toolbar: Bluetooth Sync"));
                hsSession.Run("back");

                // Port 0 lets the OS choose a free port, read back from LocalEndpoint and written
                // into the pairing line.
                var tlPc = new TcpListener(IPAddress.Loopback, 0);
                tlPc.Start();
                Pair(hsSession, ((IPEndPoint)tlPc.LocalEndpoint).Port);
                // One stock level that has not been uploaded yet; after the sync it must appear in
                // levels.csv and be marked Uploaded.
                App.Database.InsertStockLevel(new DBStockLevels(Guid.NewGuid(), "ann", 1, 12, 5, DateTime.UtcNow)).Wait();
                string strItems = Path.Combine(hsSession.DataFolder, "items.csv");
                string strLevels = Path.Combine(hsSession.DataFolder, "levels.csv");
                File.WriteAllText(strItems, "ItemID,Code,Description,Price,IsPromotion\n1,1001,Blue widget,3.50,true\n");
                // The PC side runs on a worker because the app's side only advances while the test
                // thread taps; it uploads items.csv and then receives stock levels, and its result
                // must be 1, matching the single level inserted above.
                Task<int> tskPc = Task.Run(() =>
                {
                    using (PcSyncSession pssPc = PcSyncSession.Listen(tlPc))
                    {
                        pssPc.UploadStockItems(strItems);
                        return pssPc.DownloadStockLevels(strLevels);
                    }
                });

                Assert.Contains("row: Back office PC - " + PC, hsSession.Tap("toolbar: Bluetooth Sync"));
                hsSession.Tap("row: Back office PC");
                // The 20-second bound makes a hung exchange fail the test instead of blocking it.
                Assert.True(tskPc.Wait(20000));
                tlPc.Stop();
                Assert.Equal(1, tskPc.Result);

                // A finished sync returns to the main page.
                hsSession.WaitFor("== Retail Mobility");
                // After the sync no control on the main page is still shown as disabled.
                Assert.DoesNotContain("(disabled)", hsSession.Screen);
                // Back from the main page quits the app; Restart then reopens it, so the checks
                // below read what the sync left in the database.
                hsSession.Run("back");
                Assert.True(hsSession.Device.HasQuit);
                hsSession.Restart();
                Assert.Equal("Blue widget", App.Database.GetStockItem(1).Result.Description);
                Assert.All(App.Database.GetStockLevels().Result, l => Assert.True(l.Uploaded));
                // The row the PC received carries the inserted level's fields in order: ann, 1,
                // 12, 5.
                Assert.Contains(",ann,1,12,5,", File.ReadAllText(strLevels));

                // A paired device that does not answer gives an error and leaves the page usable.
                var tlClosed = new TcpListener(IPAddress.Loopback, 0);
                // The listener only reserves a free port number and is stopped at once, so the
                // app's connection to that port is refused.
                tlClosed.Start();
                Pair(hsSession, ((IPEndPoint)tlClosed.LocalEndpoint).Port);
                tlClosed.Stop();
                hsSession.Tap("toolbar: Bluetooth Sync");
                Assert.Contains("alert: Error: Bluetooth connection to \"" + PC + "\" failed", hsSession.Tap("row: Back office PC"));
                Assert.DoesNotContain("(disabled)", hsSession.Screen);
            }
        }

        /// <summary>
        /// An update server on loopback answering the two GETs UpdateManager makes.
        /// </summary>
        private static HttpListener ServeUpdate(string strVersionCode, byte[] abytApk, out string strUrl)
        {
            // HttpListener needs an explicit port in its prefix, so a TcpListener on port 0
            // borrows a free one and releases it before the HttpListener binds it.
            var tlPort = new TcpListener(IPAddress.Loopback, 0);
            tlPort.Start();
            strUrl = "http://127.0.0.1:" + ((IPEndPoint)tlPort.LocalEndpoint).Port + "/updates/";
            tlPort.Stop();

            var hlServer = new HttpListener();
            hlServer.Prefixes.Add(strUrl);
            hlServer.Start();
            // Serves requests until the caller's using block disposes the listener; GetContext
            // then throws one of the two caught exceptions and the loop returns.
            Task.Run(() =>
            {
                while (hlServer.IsListening)
                {
                    HttpListenerContext hlcRequest;
                    try { hlcRequest = hlServer.GetContext(); }
                    catch (HttpListenerException) { return; }
                    catch (ObjectDisposedException) { return; }
                    string strPath = hlcRequest.Request.Url.AbsolutePath;
                    // The version path answers the version code as ASCII text, the apk path
                    // answers the given bytes, and any other path gets a 404 with no body.
                    byte[] abytBody = strPath == "/updates/com.valtatia.retailmobility.mobile.version" ? System.Text.Encoding.ASCII.GetBytes(strVersionCode)
                                    : strPath == "/updates/com.valtatia.retailmobility.mobile.apk" ? abytApk : null;
                    hlcRequest.Response.StatusCode = abytBody == null ? 404 : 200;
                    if (abytBody != null)
                        hlcRequest.Response.OutputStream.Write(abytBody, 0, abytBody.Length);
                    // Closing the response ends it, so the app's GET completes before the next
                    // request is read.
                    hlcRequest.Response.Close();
                }
            });
            return hlServer;
        }

        [Fact]
        public void CheckForUpdatesInstallsANewerVersion()
        {
            using (var hsSession = new HostSession())
            {
                // No server set, or none answering: already the latest.
                Assert.Contains("alert: Update: You are already using the latest version.", hsSession.Tap("toolbar: Check for Updates"));
                // A loopback address where the test expects no answer; an unreachable server gives
                // the same "latest version" alert as no server at all.
                AppSettings.UpdateServerUrl = "http://127.0.0.1:9/";
                Assert.Contains("alert: Update: You are already using the latest version.", hsSession.Tap("toolbar: Check for Updates"));

                // 50,000 bytes of a repeating pattern (i * 7 kept to its low byte, so i = 37 gives
                // 259 and then 3), compared byte for byte with the downloaded file.
                byte[] abytApk = Enumerable.Range(0, 50000).Select(i => (byte)(i * 7)).ToArray();
                // Served version code "1" must still count as the latest, while "2" below must be
                // offered as an update.
                using (HttpListener hlSame = ServeUpdate("1", abytApk, out string strUrl))
                {
                    AppSettings.UpdateServerUrl = strUrl;
                    Assert.Contains("alert: Update: You are already using the latest version.", hsSession.Tap("toolbar: Check for Updates"));
                }

                using (HttpListener hlNewer = ServeUpdate("2", abytApk, out string strUrl))
                {
                    AppSettings.UpdateServerUrl = strUrl;
                    Assert.Contains("? Update: There is an update available! Do you wish to install? (yes: Yes, no: No)", hsSession.Tap("toolbar: Check for Updates"));
                    // Answering No dismisses the question without opening the Update page.
                    Assert.DoesNotContain("== Update ==", hsSession.Run("no"));

                    hsSession.Tap("toolbar: Check for Updates");
                    string strScreen = hsSession.Run("yes");
                    // The download can outlast Run, so when no "update:" line has shown yet the
                    // test waits for one and appends it to the screen text.
                    if (!strScreen.Contains("update: "))
                        strScreen += hsSession.WaitFor("update: ");
                    Assert.Contains("== Update ==", strScreen);
                    Assert.Contains("Installing update...", strScreen);
                    Assert.Contains("progress: 100%", strScreen);
                    // The download is saved as update.apk in the app data folder and must equal
                    // the served bytes exactly.
                    Assert.Equal(abytApk, File.ReadAllBytes(Path.Combine(Globals.AppDataPath, "update.apk")));
                }
            }
        }

        [Fact]
        public void ExitClosesTheAppOnlyWhenConfirmed()
        {
            using (var hsSession = new HostSession())
            {
                // Exit asks first; answering No returns to the main page and leaves the device
                // running.
                Assert.Contains("? Alert: Are you sure you wish to exit the app? (yes: Yes, no: No)", hsSession.Tap("toolbar: Exit"));
                Assert.Contains("== Retail Mobility", hsSession.Run("no"));
                Assert.False(hsSession.Device.HasQuit);

                hsSession.Tap("toolbar: Exit");
                Assert.Contains("app closed", hsSession.Run("yes"));
                Assert.True(hsSession.Device.HasQuit);
                // Confirmed exit also clears the sync server and discovery globals.
                Assert.Null(Globals.SyncServer);
                Assert.Null(Globals.Discovery);

                // The sync port is free again.
                var tlSync = new TcpListener(IPAddress.Loopback, 10000);
                // Start throws if the port is still bound, so reaching Stop shows the app released
                // the sync port on exit.
                tlSync.Start();
                tlSync.Stop();
            }
        }
    }
}
