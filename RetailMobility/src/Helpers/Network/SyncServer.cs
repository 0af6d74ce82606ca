/*
 * Runs a device-side sync endpoint that a PC drives over TCP or Bluetooth with single-byte
 * commands. A background thread polls a TcpListener and passes each accepted client to
 * SyncServerProc, but only while Enabled is true; BluetoothSync does the same for a stream the
 * caller supplies. Both paths share SyncProcessHandler, which reads command bytes and dispatches
 * each one to a handler. A handler reads its arguments, changes the local database or settings,
 * and replies with a response byte, and the loop repeats until an exit command arrives. Each
 * session raises SyncStart, SyncProgress and SyncFinish, turns off the discovery SyncAvailable
 * flag, and turns it back on when the session ends.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using RetailMobility.PlatformSpecific;
using RetailMobility.Interfaces;
using ExtensionMethods;
using Xamarin.Forms;

namespace RetailMobility.Helpers.Network
{
    // This class implements sync server
    public class SyncServer : IDisposable
    {
        /// <summary>
        /// Port that the listener thread binds on all local addresses; it is fixed at construction
        /// because the thread starts straight away.
        /// </summary>
        readonly int m_intServerPort;

        /// <summary>
        /// Gate that the listener thread reads under lock(this) before accepting; while it is
        /// false, pending connections stay in the listener backlog.
        /// </summary>
        bool m_blnEnabled = false;
        /// <summary>
        /// True from the start to the end of a session on either transport; it is set and read
        /// under lock(this), like m_blnEnabled.
        /// </summary>
        bool m_blnIsActive = false;

        /// <summary>
        /// Lets Dispose(bool) do its teardown at most once.
        /// </summary>
        bool m_blnDisposed = false;

        Thread m_tListenThread;
        /// <summary>
        /// Dispose sets this to ask the listener loop to stop; the loop waits on it for up to 500
        /// ms on each pass.
        /// </summary>
        ManualResetEvent m_mreExitThread;
        /// <summary>
        /// The listener thread sets this as its last step, after the listener has stopped, so
        /// Dispose can block until the port is released.
        /// </summary>
        ManualResetEvent m_mreThreadExited;

        // Maintain this state as objects report progress
        int m_intNumStockItems = 0;
        /// <summary>
        /// Total read from the prepare command; HandleUploadStockItemsAsync adds each batch's rows
        /// to m_intNumStockItems and reports completion only when the two are exactly equal.
        /// </summary>
        int m_intTotalStockItems = 0;

        /// <summary>
        /// The same pair for stock codes, reset by HandlePrepareUploadStockCodesAsync and advanced
        /// by HandleUploadStockCodes.
        /// </summary>
        int m_intNumStockCodes = 0;
        int m_intTotalStockCodes = 0;

        /// <summary>
        /// Raised at session start, before SyncAvailable is cleared; for TCP sessions it runs on
        /// the listener thread.
        /// </summary>
        public event SyncStartEventHandler SyncStart;
        /// <summary>
        /// Raised synchronously from inside the command handlers, so a slow subscriber delays the
        /// protocol replies.
        /// </summary>
        public event SyncProgressEventHandler SyncProgress;
        /// <summary>
        /// Raised in the finally block of each session, so it fires even when the session threw; in
        /// that case ReloadRequired is false, because the handler's result was never assigned.
        /// </summary>
        public event SyncFinishEventHandler SyncFinish;

        /// <summary>
        /// The listener thread reads this while other code sets it, so both accessors take the
        /// lock.
        /// </summary>
        public bool Enabled
        {
            get { lock (this) { return m_blnEnabled; } }
            set { lock (this) { m_blnEnabled = value; } }
        }

        /// <summary>
        /// True while a session is running; callers can only read it.
        /// </summary>
        public bool IsActive
        {
            get { lock (this) { return m_blnIsActive; }}
        }

        /// <summary>
        /// Creates both events unsignalled and starts the listener thread at once, so the port is
        /// bound right after construction; accepting still waits for Enabled to be set.
        /// </summary>
        public SyncServer(int intPort)
        {
            m_intServerPort = intPort;

            m_mreExitThread = new ManualResetEvent(false);
            m_mreThreadExited = new ManualResetEvent(false);

            m_tListenThread = new Thread(ListenThreadProc) { Name = "Sync listener thread" };
            m_tListenThread.Start();
        }

        // Non-blocking loop to listen for connections
        private void ListenThreadProc()
        {
            // Declared outside the try so the finally block can stop the listener even when the
            // loop ends through an exception.
            TcpListener tlListener = null;

            try
            {
                // A bind failure, such as the port already in use, goes to the outer catch; the
                // thread still sets m_mreThreadExited afterwards, so Dispose does not block
                // forever.
                tlListener = new TcpListener(new IPEndPoint(IPAddress.Any, m_intServerPort));
                tlListener.Start();

                // Polling with Pending instead of a blocking AcceptTcpClient lets the loop notice
                // the exit event within about 500 ms.
                while (true)
                {
                    // The catch on each pass keeps one failed poll or session start from ending
                    // the listener.
                    try
                    {
                        // Quit when flag is set
                        if (m_mreExitThread.WaitOne(500, false))
                            break;

                        // Any pending connection?
                        if (tlListener.Pending())
                        {
                            // Lock and get enabled flag
                            bool blnEnabled;
                            // Copies the flag under the lock. The connection is accepted only when
                            // the flag is set; otherwise it stays pending and is checked again on
                            // the next pass.
                            lock (this) { blnEnabled = m_blnEnabled; }

                            if (blnEnabled)
                            {
                                // SyncServerProc is async void, so control comes back to this loop
                                // once the session reaches an await that does not complete at
                                // once, and the rest of the session carries on from there.
                                try { SyncServerProc(tlListener.AcceptTcpClient()); }
                                catch { }
                            }
                        }                       
                    }
                    catch { }
                }
            }
            catch { }
            finally
            {
                // Stop listening
                try { tlListener?.Stop(); }
                catch { }
            }

            // Signal thread exited
            m_mreThreadExited.Set();
        }

        // Process R3 connection
        private async void SyncServerProc(TcpClient tcClient)
        {
            // Stays false unless SyncProcessHandler returns normally, so a session that throws
            // reports no reload in SyncFinish.
            bool blnReloadRequired = false;

            // Send start event
            IPEndPoint ieClient = (IPEndPoint)tcClient.Client.RemoteEndPoint;

            // Marked active before SyncStart, so handlers that read IsActive see true.
            lock (this)
                m_blnIsActive = true;

            // Passes the PC's remote endpoint to subscribers.
            SyncStart?.Invoke(this, new SyncStartEventArgs(ieClient));

            // Prevent broadcast response while sync is active
            Globals.Discovery.SyncAvailable = false;

            DebugLog.WriteLine("Sync server accepted connection");

            try
            {
                // Set progress
                SyncProgress?.Invoke(this, new SyncProgressEventArgs("Starting sync", "Preparing to sync..."));

                // The session runs until SyncProcessHandler returns after an exit command or an
                // exception ends it; the stream is disposed either way.
                using (NetworkStream nsStream = tcClient.GetStream())
                {
                    blnReloadRequired = await SyncProcessHandler(nsStream);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so the finally block always restores the
                // active flag and SyncAvailable.
                DebugLog.WriteException(e, "SyncServerProc");
            }
            finally
            {
                DebugLog.WriteLine("Sync server connection closing");

                // No longer active
                try
                {
                    // Cleared before SyncFinish, so subscribers see the server as idle.
                    lock (this)
                        m_blnIsActive = false;

                    // Send finish event
                    SyncFinish?.Invoke(this, new SyncFinishEventArgs(blnReloadRequired));
                }
                catch { }

                // Close TCP/IP - also closes nsStream
                try { tcClient.Close(); }
                catch { }

                DebugLog.WriteLine("Sync server connection closed");

                // Allow broadcast response again, unless the app has closed meanwhile
                // (KillApplication) and discovery has stopped.
                if (Globals.Discovery != null)
                    Globals.Discovery.SyncAvailable = true;
            }
        }


        /// <summary>
        /// Runs one sync session over a Bluetooth stream supplied by the caller, through the same
        /// command loop as TCP. Enabled does not gate it. SyncStart receives an endpoint built from
        /// IPAddress.Any and the server port, because this stream has no IP peer. The stream is
        /// closed in the finally block, and the returned task completes only after SyncFinish has
        /// been raised.
        /// </summary>
        public async Task BluetoothSync(BluetoothStream bsStream)
        {
            // Same rule as in SyncServerProc: only a normal return from the loop can make this
            // true.
            bool blnReloadRequired = false;

            lock (this)
                m_blnIsActive = true;

            SyncStart?.Invoke(this, new SyncStartEventArgs(new IPEndPoint(IPAddress.Any, m_intServerPort)));

            // Prevent broadcast response while sync is active
            Globals.Discovery.SyncAvailable = false;

            DebugLog.WriteLine("Sync server accepted connection");

            try
            {
                // Set progress
                SyncProgress?.Invoke(this, new SyncProgressEventArgs("Starting sync", "Preparing to sync..."));

                blnReloadRequired = await SyncProcessHandler(bsStream);
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown from here, so code awaiting this task
                // does not receive it.
                DebugLog.WriteException(e, "BluetoothSync");
            }
            finally
            {
                DebugLog.WriteLine("Sync server connection closing");

                // No longer active
                try
                {
                    lock (this)
                        m_blnIsActive = false;

                    // Send finish event
                    SyncFinish?.Invoke(this, new SyncFinishEventArgs(blnReloadRequired));
                }
                catch { }

                // close bluetooth
                try { bsStream.Close(); }
                catch { }

                DebugLog.WriteLine("Sync server connection closed");

                // Allow broadcast response again
                Globals.Discovery.SyncAvailable = true;
            }
        }

        /// <summary>
        /// Reads one command byte at a time and dispatches it until an exit command arrives, then
        /// returns whether any data-changing command ran. All handlers share the stream, each
        /// reading its own arguments and writing its reply in order. A handler that reads or writes
        /// a different number of bytes than the PC expects therefore shifts every later command. A
        /// byte that matches no case is ignored, and the next byte is read as a command.
        /// </summary>
        async Task<bool> SyncProcessHandler(Stream sStream)
        {
            bool blnExitSyncLoop = false;
            // Once any data-changing case sets this, it stays true for the rest of the session.
            bool blnReloadRequired = false;

            do
            {
                SyncCommand scCommand = (SyncCommand)(byte)sStream.ReadByte();

                switch (scCommand)
                {
                    case SyncCommand.Ping:
                        // Ping
                        HandlePing(sStream);
                        break;

                    case SyncCommand.GetStocktakeID:
                        // Get stocktake identifier
                        await HandleGetStocktakeIDAsync(sStream);
                        break;

                    case SyncCommand.SetStocktakeID:
                        // Set stocktake identifier
                        await HandleSetStocktakeIDAsync(sStream);
                        break;

                    // STOCK ITEMS UPLOAD
                    case SyncCommand.PrepareUploadStockItems:
                        // Clearing and reloading stock items changes local data, so the flag is
                        // set even before the upload has finished.
                        blnReloadRequired = true;
                        await HandlePrepareUploadStockItemsAsync(sStream);
                        break;

                    case SyncCommand.UploadStockItems:
                        blnReloadRequired = true;
                        await HandleUploadStockItemsAsync(sStream);
                        break;

                    // STOCK CODES UPLOAD
                    case SyncCommand.PrepareUploadStockCodes:
                        blnReloadRequired = true;
                        await HandlePrepareUploadStockCodesAsync(sStream);
                        break;

                    case SyncCommand.UploadStockCodes:
                        blnReloadRequired = true;
                        await HandleUploadStockCodes(sStream);
                        break;

                    // GET COUNT OF ITEMS SCANNED
                    case SyncCommand.GetStockScanCount:
                        await HandleGetStockScanCount(sStream);
                        break;

                    // STOCK LEVELS DOWNLOAD
                    case SyncCommand.PrepareDownloadStockLevels:
                        // This only reports a count and changes nothing, so the reload flag is
                        // left alone.
                        await HandlePrepareDownloadStockLevels(sStream);
                        break;

                    case SyncCommand.DownloadStockLevels:
                        // Sending stock levels also marks them as uploaded in the database, which
                        // counts as a local change.
                        blnReloadRequired = true;
                        await HandleDownloadStockLevels(sStream);
                        break;

                    // STOCK LEVELS CLEAR
                    case SyncCommand.ClearStockLevels:
                        blnReloadRequired = true;
                        await HandleClearStockLevels(sStream);
                        break;

                    // DOWNLOAD DATABASE
                    case SyncCommand.DownloadDatabase:
                        // Reads the database without changing it.
                        await HandleDownloadDatabase(sStream);
                        break;

                    // UPLOAD DATABASE
                    case SyncCommand.UploadDatabase:
                        blnReloadRequired = true;
                        await HandleUploadDatabase(sStream);
                        break;

                    // EXIT SYNC
                    case SyncCommand.ExitSync:
                        // Unlike the other replies, this sends the enum name as ASCII text rather
                        // than a response byte.
                        sStream.WriteBytes(Encoding.ASCII.GetBytes(SyncCommand.ExitSync.ToString()));
                        blnExitSyncLoop = true;
                        break;

                    // R3 EXTENDED COMMANDS
                    case SyncCommand.PrepareUploadProducts:
                        // Clears the products table without setting the reload flag; the batch
                        // uploads that follow set it.
                        await HandlePrepareUploadProducts(sStream);
                        break;

                    case SyncCommand.BatchUploadProducts:
                        blnReloadRequired = true;
                        await HandleBatchUploadProducts(sStream);
                        break;

                    case SyncCommand.PrepareUploadBarcodes:
                        await HandlePrepareUploadBarcodes(sStream);
                        break;

                    case SyncCommand.BatchUploadBarcodes:
                        blnReloadRequired = true;
                        await HandleBatchUploadBarcodes(sStream);
                        break;

                    // R3 NEW COMMANDS
                    case SyncCommand.DownloadConfiguration:
                        // The four configuration and timestamp commands work on settings, not
                        // tables, and leave the reload flag unchanged.
                        HandleDownloadConfiguration(sStream);
                        break;

                    case SyncCommand.UploadConfiguration:
                        HandleUploadConfiguration(sStream);
                        break;

                    case SyncCommand.GetProductDataTimestamp:
                        HandleGetProductDataTimestamp(sStream);
                        break;

                    case SyncCommand.SetProductDataTimestamp:
                        HandleSetProductDataTimestamp(sStream);
                        break;

                    // SHELFTOUCH SPECIFIC FUNCTION
                    case SyncCommand.ShelfExitSync:
                        // Replies by echoing the command byte itself.
                        sStream.WriteByte((byte)SyncCommand.ShelfExitSync);
                        blnExitSyncLoop = true;
                        break;

                    // SHELFTOUCH SPECIFIC FUNCTION
                    case SyncCommand.KillApplication:
                        // Echoes the command byte and closes the stream before leaving the loop;
                        // on Android the app is then asked to close. The null check on
                        // Globals.Discovery in SyncServerProc's finally block covers this case.
                        sStream.WriteByte((byte)SyncCommand.KillApplication);
                        sStream.Close();
                        blnExitSyncLoop = true;

                        if (Device.RuntimePlatform == "Android")
                        {
                            DependencyService.Get<IAndroidMethods>().CloseApp();
                        }

                        break;
                }

            } while (!blnExitSyncLoop);
            return blnReloadRequired;
}

        #region COMMAND ROUTINES

        // PC is testing connection is still working 
        private void HandlePing(Stream nsStream)
        {
            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.Success);
        }

        /// <summary>
        /// Empties the products table before the BatchUploadProducts batches arrive, and replies
        /// only after the delete has finished, so no batch is processed while the delete is still
        /// running.
        /// </summary>
        private async Task HandlePrepareUploadProducts(Stream nsStream)
        {
            // Clear products table
            await App.Database.DeleteAllProducts();

            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.PrepareUploadProductsCompleted);
        }

        /// <summary>
        /// Reads one batch: a compressed flag, a row count, a byte length, and then that many
        /// bytes, all buffered before parsing starts. Rows are parsed one after another from the
        /// buffer, or from a deflate stream over it, and inserted one at a time. The row count
        /// alone decides how many records are read, so it must match what the byte block holds. The
        /// handshake is written only after every row has been inserted.
        /// </summary>
        private async Task HandleBatchUploadProducts(Stream nsStream)
        {
            // Get transmission details
            bool blnCompressed = nsStream.ReadBoolean();
            int intNumRows = nsStream.ReadInteger();
            int intLength = nsStream.ReadInteger();

            // Get records from network stream
            using (MemoryStream msData = nsStream.GetMemoryStream(intLength))
            {
                if (blnCompressed)
                {
                    using (DeflateStream dsDecompress = new DeflateStream(msData, CompressionMode.Decompress))
                    {
                        // Equivalent to intRow < intNumRows; a count of zero or less reads no
                        // rows.
                        for (int intRow = 0; intRow <= intNumRows - 1; intRow++)
                        {
                            Databases.Models.DBProduct ipRecord = new Databases.Models.DBProduct();
                            ipRecord.FromStream(dsDecompress);
                            await App.Database.InsertProduct(ipRecord);
                        }
                    }
                }
                else
                {
                    for (int intRow = 0; intRow <= intNumRows - 1; intRow++)
                    {
                        Databases.Models.DBProduct ipRecord = new Databases.Models.DBProduct();
                        ipRecord.FromStream(msData);
                        await App.Database.InsertProduct(ipRecord);
                    }
                }
            }

            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.BatchUploadProductsCompleted);
        }

        /// <summary>
        /// Same pattern as HandlePrepareUploadProducts, applied to the barcodes table.
        /// </summary>
        private async Task HandlePrepareUploadBarcodes(Stream nsStream)
        {
            // Clear barcodes table
            await App.Database.DeleteAllBarcodes();

            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.PrepareUploadBarcodesCompleted);
        }

        /// <summary>
        /// Same batch layout as HandleBatchUploadProducts, producing DBBarcode rows.
        /// </summary>
        private async Task HandleBatchUploadBarcodes(Stream nsStream)
        {
            // Get transmission details
            bool blnCompressed = nsStream.ReadBoolean();
            int intNumRows = nsStream.ReadInteger();
            int intLength = nsStream.ReadInteger();

            // Get records from network stream
            using (MemoryStream msData = nsStream.GetMemoryStream(intLength))
            { 
                if (blnCompressed)
                {
                    using (DeflateStream dsDecompress = new DeflateStream(msData, CompressionMode.Decompress))
                    {
                        for (int intRow = 0; intRow <= intNumRows - 1; intRow++)
                        {
                            Databases.Models.DBBarcode ibRecord = new Databases.Models.DBBarcode();
                            ibRecord.FromStream(dsDecompress);
                            await App.Database.InsertBarcode(ibRecord);
                        }
                    }
                }
                else
                {
                    for (int intRow = 0; intRow <= intNumRows - 1; intRow++)
                    {
                        Databases.Models.DBBarcode ibRecord = new Databases.Models.DBBarcode();
                        ibRecord.FromStream(msData);
                        await App.Database.InsertBarcode(ibRecord);
                    }
                }
            }

            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.BatchUploadBarcodesCompleted);
        }

        /// <summary>
        /// Copies the device and label printer settings into a DeviceSettings object, then sends
        /// its serialized string followed by the handshake byte. The fields match those
        /// HandleUploadConfiguration writes back, so settings read here can be edited and returned.
        /// </summary>
        private void HandleDownloadConfiguration(Stream nsStream)
        {
            DeviceSettings dsSettings = new DeviceSettings()
            {
                DeviceName = AppSettings.DeviceName,
                LabelPrinterDpiX = AppSettings.LabelPrinterDpiX,
                LabelPrinterDpiY = AppSettings.LabelPrinterDpiY,
                LabelWidthDots = AppSettings.LabelWidthDots,
                LabelHeightDots = AppSettings.LabelHeightDots,
                LabelTearOffDistance = AppSettings.LabelTearOffDistance,
                LabelBlackMarkOffset = AppSettings.LabelBlackMarkOffset,
                LabelPrinterMac = AppSettings.LabelPrinterMac,
                LabelPrinterLanguage = AppSettings.PrinterLanguage,
                LabelPriceFontSize = AppSettings.LabelPriceFontSize,
                LabelDescriptionFontSize = AppSettings.LabelDescriptionFontSize,
                LabelCodeFontSize = AppSettings.LabelCodeFontSize,
                LabelPrinterTone = AppSettings.LabelPrinterTone,
                LabelPrinterSpeed = AppSettings.LabelPrinterSpeed,
                LabelDescriptionWidth = AppSettings.LabelDescriptionWidth,
                LabelBarcodeSize = AppSettings.LabelBarcodeSize,
                LabelBarcodeMargin = AppSettings.LabelBarcodeMargin,
                LabelPriceDollarDigits = AppSettings.LabelPriceDollarDigits,
                LabelLayoutSelection = AppSettings.LabelLayoutSelection,
            };

            nsStream.WriteString(dsSettings.Serialize());

            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.DownloadConfigurationCompleted);
        }

        /// <summary>
        /// Deserializes settings from a string the PC sends and writes each field back to
        /// AppSettings before acknowledging. PrinterLanguage is filled from LabelPrinterLanguage,
        /// the one field whose name differs between the two sides.
        /// </summary>
        private void HandleUploadConfiguration(Stream nsStream)
        {
            // Load settings
            DeviceSettings dsSettings = DeviceSettings.Deserialize(nsStream.ReadString());

            // Update application settings
            AppSettings.DeviceName = dsSettings.DeviceName;
            AppSettings.LabelPrinterDpiX = dsSettings.LabelPrinterDpiX;
            AppSettings.LabelPrinterDpiY = dsSettings.LabelPrinterDpiY;
            AppSettings.LabelWidthDots = dsSettings.LabelWidthDots;
            AppSettings.LabelHeightDots = dsSettings.LabelHeightDots;
            AppSettings.LabelTearOffDistance = dsSettings.LabelTearOffDistance;
            AppSettings.LabelBlackMarkOffset = dsSettings.LabelBlackMarkOffset;
            AppSettings.LabelPrinterMac = dsSettings.LabelPrinterMac;
            AppSettings.PrinterLanguage = dsSettings.LabelPrinterLanguage;
            AppSettings.LabelPriceFontSize = dsSettings.LabelPriceFontSize;
            AppSettings.LabelDescriptionFontSize = dsSettings.LabelDescriptionFontSize;
            AppSettings.LabelCodeFontSize = dsSettings.LabelCodeFontSize;
            AppSettings.LabelPrinterTone = dsSettings.LabelPrinterTone;
            AppSettings.LabelPrinterSpeed = dsSettings.LabelPrinterSpeed;
            AppSettings.LabelDescriptionWidth = dsSettings.LabelDescriptionWidth;
            AppSettings.LabelBarcodeSize = dsSettings.LabelBarcodeSize;
            AppSettings.LabelBarcodeMargin = dsSettings.LabelBarcodeMargin;
            AppSettings.LabelPriceDollarDigits = dsSettings.LabelPriceDollarDigits;
            AppSettings.LabelLayoutSelection = dsSettings.LabelLayoutSelection;

            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.UploadConfigurationCompleted);
        }

        /// <summary>
        /// Sends the stored product data timestamp, then the handshake.
        /// </summary>
        private void HandleGetProductDataTimestamp(Stream nsStream)
        {
            nsStream.WriteDateTime(AppSettings.ProductDataTimestamp);

            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.GetProductDataTimestampCompleted);
        }

        /// <summary>
        /// Stores the timestamp read from the stream, then acknowledges.
        /// </summary>
        private void HandleSetProductDataTimestamp(Stream nsStream)
        {
            AppSettings.ProductDataTimestamp = nsStream.ReadDateTime();

            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.SetProductDataTimestampCompleted);
        }

        /// <summary>
        /// Searches the config rows for the CurrentStocktakeID key and returns the first match as a
        /// GUID, or Guid.Empty when the key is absent. The same handshake follows in both cases.
        /// The stored value uses the hex format written by GuidToString, which StringToGuid parses
        /// back.
        /// </summary>
        private async Task HandleGetStocktakeIDAsync(Stream nsStream)
        {
            // Look for current stocktake ID in configs
            foreach (Databases.Models.DBConfig dbConfig in await App.Database.GetConfigs())
            {
                if (dbConfig.Key == "CurrentStocktakeID")
                {
                    // Return current stocktake ID
                    nsStream.WriteGuid(StringToGuid(dbConfig.Value));

                    // Send handshake
                    nsStream.WriteByte((byte)SyncResponse.GetStocktakeIDCompleted);

                    // Returns after the first match so the fallback reply is not sent as well.
                    return;
                }
            }

            // Send empty guid - stocktakeID unknown
            nsStream.WriteGuid(Guid.Empty);

            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.GetStocktakeIDCompleted);
        }

        /// <summary>
        /// Reads a GUID and writes it as hex text under CurrentStocktakeID, updating the first
        /// existing row or inserting a new one. It then copies the GUID to
        /// Globals.Discovery.StocktakeID before replying.
        /// </summary>
        private async Task HandleSetStocktakeIDAsync(Stream nsStream)
        {
            bool blnFound = false;

            // Store current stocktake ID - replace value if key found
            Guid gGuid = nsStream.ReadGuid();

            foreach (Databases.Models.DBConfig dbConfig in await App.Database.GetConfigs())
            {
                if (dbConfig.Key == "CurrentStocktakeID")
                {
                    // The found row keeps its identity and goes back to InsertConfig carrying the
                    // new value.
                    dbConfig.Value = GuidToString(gGuid);
                    await App.Database.InsertConfig(dbConfig);
                    blnFound = true;
                    break;
                }
            }

            // Add if not found
            if (!blnFound)
            {
                // Reached only when no row had the key.
                Databases.Models.DBConfig dbConfig = new Databases.Models.DBConfig()
                {
                    Key = "CurrentStocktakeID",
                    Value = GuidToString(gGuid),
                };

                await App.Database.InsertConfig(dbConfig);
            }

            // Save copy in settings
            Globals.Discovery.StocktakeID = gGuid;

            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.SetStocktakeIDCompleted);
        }

        /// <summary>
        /// Starts a stock-item upload: resets the progress counter, reads the total row count the
        /// PC will send, clears the stock item table, and replies. The reply comes after the
        /// delete, so it tells the PC that the table is empty and the counters are ready.
        /// </summary>
        private async Task HandlePrepareUploadStockItemsAsync(Stream nsStream)
        {
            // Set progress
            SyncProgress?.Invoke(this, new SyncProgressEventArgs("Products", "Clearing products..."));
            
            // Get number of records to download and set count to 0
            m_intNumStockItems = 0;
            m_intTotalStockItems = nsStream.ReadInteger();
            
            // Clear products table
            await App.Database.DeleteAllStockItems();

            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.PrepareUploadStockItemsCompleted);
        }

        /// <summary>
        /// Imports one batch of stock items with the same framing as HandleBatchUploadProducts, but
        /// through Import rather than FromStream. The opening progress text shows the rows received
        /// before this batch. For example, with a total of 2500 and batches of 1000, the batches
        /// report 0, 1000 and 2000 of 2500, and the third then reports Download complete at 2500.
        /// </summary>
        private async Task HandleUploadStockItemsAsync(Stream nsStream)
        {
            // Set progress
            SyncProgress?.Invoke(this, new SyncProgressEventArgs("Products (" + m_intNumStockItems.ToString() + " of " + m_intTotalStockItems.ToString() + ")", "Downloading products..."));

            // Get transmission details
            bool blnCompressed = nsStream.ReadBoolean();
            int intNumRows = nsStream.ReadInteger();
            int intLength = nsStream.ReadInteger();

            // Get records from network stream
            using (MemoryStream msData = nsStream.GetMemoryStream(intLength))
            { 
                if (blnCompressed)
                {
                    using (DeflateStream dsDecompress = new DeflateStream(msData, CompressionMode.Decompress))
                    {
                        for (int intRow = 0; intRow <= intNumRows - 1; intRow++)
                        {
                            Databases.Models.DBStockItems sisRecord = new Databases.Models.DBStockItems();
                            sisRecord.Import(dsDecompress);
                            await App.Database.InsertStockItem(sisRecord);
                        }
                    }
                }
                else
                {
                    for (int intRow = 0; intRow <= intNumRows - 1; intRow++)
                    {
                        Databases.Models.DBStockItems sisRecord = new Databases.Models.DBStockItems();
                        sisRecord.Import(msData);
                        await App.Database.InsertStockItem(sisRecord);
                    }
                }
            }

            // The counter only grows here. The completion message needs an exact match with the
            // prepared total, so if the running count never lands on it, no completion progress is
            // sent.
            m_intNumStockItems += intNumRows;

            // Set progress
            if (m_intNumStockItems == m_intTotalStockItems)
                SyncProgress?.Invoke(this, new SyncProgressEventArgs("Products (" + m_intNumStockItems.ToString() + " of " + m_intTotalStockItems.ToString() + ")", "Download complete"));

            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.UploadStockItemsCompleted);
        }

        /// <summary>
        /// Stock-code counterpart of HandlePrepareUploadStockItemsAsync: resets the counter, reads
        /// the expected total, clears the table, and acknowledges.
        /// </summary>
        private async Task HandlePrepareUploadStockCodesAsync(Stream nsStream)
        {
            // Set progress
            SyncProgress?.Invoke(this, new SyncProgressEventArgs("Stock codes", "Clearing stock codes..."));
            
            // Get number of records to download and set count to 0
            m_intNumStockCodes = 0;
            m_intTotalStockCodes = nsStream.ReadInteger();

            // Clear stock codes table
            await App.Database.DeleteAllStockCodes();
            
            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.PrepareUploadStockCodesCompleted);
        }

        /// <summary>
        /// Imports one batch of stock codes with the same framing and progress rule as
        /// HandleUploadStockItemsAsync, and reports Import complete when the running count equals
        /// the prepared total.
        /// </summary>
        private async Task HandleUploadStockCodes(Stream nsStream)
        {
            // Set progress
            SyncProgress?.Invoke(this, new SyncProgressEventArgs("Stock codes (" + m_intNumStockCodes.ToString() + " of " + m_intTotalStockCodes.ToString() + ")", "Importing data..."));

            // Get transmission details
            bool blnCompressed = nsStream.ReadBoolean();
            int intNumRows = nsStream.ReadInteger();
            int intLength = nsStream.ReadInteger();

            // Get records from network stream
            using (MemoryStream msData = nsStream.GetMemoryStream(intLength))
            {
                if (blnCompressed)
                {
                    using (DeflateStream dsDecompress = new DeflateStream(msData, CompressionMode.Decompress))
                    {
                        for (int intRow = 0; intRow <= intNumRows - 1; intRow++)
                        {
                            Databases.Models.DBStockCodes scRecord = new Databases.Models.DBStockCodes();
                            scRecord.Import(dsDecompress);
                            await App.Database.InsertStockCodes(scRecord);
                        }
                    }
                }
                else
                {
                    for (int intRow = 0; intRow <= intNumRows - 1; intRow++)
                    {
                        Databases.Models.DBStockCodes scRecord = new Databases.Models.DBStockCodes();
                        scRecord.Import(msData);
                        await App.Database.InsertStockCodes(scRecord);
                    }
                }
            }

            m_intNumStockCodes += intNumRows;

            // Set progress
            if (m_intNumStockCodes == m_intTotalStockCodes)
                SyncProgress?.Invoke(this, new SyncProgressEventArgs("Stock codes (" + m_intNumStockCodes.ToString() + " of " + m_intTotalStockCodes.ToString() + ")", "Import complete"));
            
            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.UploadStockCodesCompleted);
        }

        /// <summary>
        /// Sends the local stock level count as an integer, then the handshake.
        /// </summary>
        private async Task HandleGetStockScanCount(Stream nsStream)
        {
            SyncProgress?.Invoke(this, new SyncProgressEventArgs("Stock levels", "Sending scan stats..."));
            
            // Write number of records
            nsStream.WriteInteger(await App.Database.GetStockLevelCount());

            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.GetStockScanCountCompleted);
        }

        /// <summary>
        /// Sends the same count as HandleGetStockScanCount but with its own response byte; that
        /// count bounds the windows HandleDownloadStockLevels will serve.
        /// </summary>
        private async Task HandlePrepareDownloadStockLevels(Stream nsStream)
        {
            SyncProgress?.Invoke(this, new SyncProgressEventArgs("Stock levels", "Reading local data..."));

            // Write number of records that needs to be uploaded
            nsStream.WriteInteger(await App.Database.GetStockLevelCount());

            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.PrepareDownloadStockLevelsCompleted);
        }

        /// <summary>
        /// Serves one window of stored stock levels. The PC sends a compressed flag, a start index
        /// and a count. The reply is the row count, the byte length, the bytes, and then the
        /// handshake. The records sent are then marked as uploaded and saved back. Consecutive
        /// windows cover every record exactly once only if GetStockLevels returns the records in
        /// the same order on each call.
        /// </summary>
        private async Task HandleDownloadStockLevels(Stream nsStream)
        {
            int intStockCount = await App.Database.GetStockLevelCount();

            // Create new list of stock records that need downloading
            List<Databases.Models.DBStockLevels> lstRecords = new List<Databases.Models.DBStockLevels>();
            
            // Read all data
            List<Databases.Models.DBStockLevels> stockLevels = await App.Database.GetStockLevels();

            // Extract subset of records stored
            bool blnCompressed = nsStream.ReadBoolean();
            int intStart = nsStream.ReadInteger();
            int intCount = nsStream.ReadInteger();

            // Set progress
            SyncProgress?.Invoke(this, new SyncProgressEventArgs("Stock levels (" + intStart.ToString() + ", " + intStockCount.ToString() + ")", "Uploading records..."));

            // The upper bound is the smaller of the window end and the last record. Example: start
            // 100, count 50 and 120 records give Math.Min(149, 119) = 119, so rows 100 to 119 are
            // sent, 20 records; a start of 120 or more sends zero rows.
            for (int intRow = intStart; intRow <= Math.Min(intStart + intCount - 1, intStockCount - 1); intRow++)
            {
                lstRecords.Add(stockLevels[intRow]);
            }               
            
            byte[] abytData;

            // Compose network stream
            using (MemoryStream msData = new MemoryStream())
            {
                if (blnCompressed)
                {
                    // The deflate stream is disposed when this using ends, before msData.ToArray,
                    // so its final compressed block is written into msData.
                    using (DeflateStream dsCompress = new DeflateStream(msData,CompressionMode.Compress))
                    {
                        foreach (Databases.Models.DBStockLevels stStockTakeRecord in lstRecords)
                            stStockTakeRecord.Export(dsCompress);

                        // Flush to ensure all data received
                        dsCompress.Flush();
                    }
                }
                else
                {
                    foreach (Databases.Models.DBStockLevels stStockTakeRecord in lstRecords)
                        stStockTakeRecord.Export(msData);
                }

                // ToArray still works after disposing the deflate stream has also closed msData.
                abytData = msData.ToArray();
            }

            // Write number of rows in this transmission
            nsStream.WriteInteger(lstRecords.Count);

            // Write size of data
            nsStream.WriteInteger(abytData.Length);
            
            // Send data
            nsStream.WriteBytes(abytData);
            
            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.DownloadStockLevelsCompleted);

            // Set progress
            SyncProgress?.Invoke(this, new SyncProgressEventArgs("Stock levels (" + intStart.ToString() + ", " + lstRecords.Count.ToString() + ", " + intStockCount.ToString() + ")", "Uploading records..."));

            // Records are flagged and saved only after the whole reply, handshake included, has
            // been written.
            foreach (Databases.Models.DBStockLevels stStockTakeRecord in lstRecords)
                stStockTakeRecord.Uploaded = true;

            await App.Database.UpdateAllStockLevels(lstRecords);
        }

        /// <summary>
        /// Deletes all stock levels and acknowledges once the delete has completed.
        /// </summary>
        private async Task HandleClearStockLevels(Stream nsStream)
        {
            // Set progress
            SyncProgress?.Invoke(this, new SyncProgressEventArgs("Stock levels", "Clearing local data..."));

            await App.Database.DeleteAllStockLevels();

            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.ClearStockLevelsCompleted);
        }

        /// <summary>
        /// Sends the whole database file. With compression, the stream carries the raw size, the
        /// compressed size, the data and then the handshake; without it, the size, the data and the
        /// handshake. Example: a 1,000,000-byte file that deflates to 300,000 bytes sends 1000000,
        /// then 300000, then the 300,000 bytes.
        /// </summary>
        private async Task HandleDownloadDatabase(Stream nsStream)
        {
            // Set progress
            SyncProgress?.Invoke(this, new SyncProgressEventArgs("Database", "Uploading database..."));

            // Configure upload
            bool blnUseCompression = nsStream.ReadBoolean();

            // Read database
            byte[] baData = await App.Database.ReadDatabase();

            // Compress data
            int intSize;

            if (blnUseCompression)
            {
                // Send size before decompression
                nsStream.WriteInteger(baData.Length); 

                baData = Compress(baData);
                intSize = baData.Length;
            }
            else
            {
                intSize = baData.Length;
            }
            
            // Send size
            nsStream.WriteInteger(intSize);

            // Send data
            nsStream.Write(baData, 0, baData.Length);

            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.DownloadDatabaseCompleted);

            // Set progress
            SyncProgress?.Invoke(this, new SyncProgressEventArgs("Waiting", "Waiting for client..."));
        }

        /// <summary>
        /// Replaces the database with one sent by the PC, then reloads the stocktake ID from its
        /// config rows into Globals.Discovery. The fields are read in this order: compressed flag,
        /// data size, raw size (only when compressed), then the data. Here the raw size comes after
        /// the data size, the reverse of HandleDownloadDatabase. If the new database has no
        /// CurrentStocktakeID row, Globals.Discovery.StocktakeID keeps its previous value.
        /// </summary>
        private async Task HandleUploadDatabase(Stream nsStream)
        {
            // Set progress
            SyncProgress?.Invoke(this, new SyncProgressEventArgs("Database", "Downloading database..."));

            // Get compressed flag
            bool blnUseCompression = nsStream.ReadBoolean();

            // Get data size
            int intSize = nsStream.ReadInteger();
            int intRawSize;

            byte[] baData;

            if (blnUseCompression)
            {
                // Read so the stream stays aligned with the sender; Decompress finds the output
                // length by itself.
                intRawSize = nsStream.ReadInteger();
                baData = nsStream.ReadBytes(intSize);
                baData = Decompress(baData);
            }
            else
            {
                baData = nsStream.ReadBytes(intSize);
            }

            // Read database
            await App.Database.WriteDatabase(baData);

            // Look for current stocktake ID in configs
            foreach (Databases.Models.DBConfig dbConfig in await App.Database.GetConfigs())
            {
                if (dbConfig.Key == "CurrentStocktakeID")
                {
                    Globals.Discovery.StocktakeID = StringToGuid(dbConfig.Value);
                    break;
                }
            }

            // Send handshake
            nsStream.WriteByte((byte)SyncResponse.UploadDatabaseCompleted);

            // Set progress
            SyncProgress?.Invoke(this, new SyncProgressEventArgs("Waiting", "Waiting for client..."));
        }

        #endregion
        #region OTHER ROUTINES

        /// <summary>
        /// Deflates a whole buffer in memory; the inner using disposes the deflate stream before
        /// ToArray, so the last compressed block is already in msData.
        /// </summary>
        byte[] Compress(byte[] abytSource)
        {
            using (MemoryStream msData = new MemoryStream())
            {
                using (DeflateStream dsCompress = new DeflateStream(msData, CompressionMode.Compress))
                    dsCompress.Write(abytSource, 0, abytSource.Length);

                return msData.ToArray();
            }
        }

        /// <summary>
        /// Inflates a whole buffer by copying the deflate stream into a growing MemoryStream, so
        /// the output size does not need to be known in advance.
        /// </summary>
        byte[] Decompress(byte[] abytSource)
        {
            using (MemoryStream msSource = new MemoryStream(abytSource))
            using (MemoryStream msData = new MemoryStream())
            {
                using (DeflateStream dsDecompress = new DeflateStream(msSource, CompressionMode.Decompress))
                    dsDecompress.CopyTo(msData);

                return msData.ToArray();
            }
        }

        /// <summary>
        /// Formats the GUID as 32 uppercase hex digits taken from ToByteArray, whose first three
        /// fields are little-endian, so the text differs from Guid.ToString. Example:
        /// 00112233-4455-6677-8899-aabbccddeeff becomes 33221100554477668899AABBCCDDEEFF.
        /// </summary>
        string GuidToString(Guid gGuid)
        {
            StringBuilder sbGuid = new StringBuilder();

            foreach (byte bytByte in gGuid.ToByteArray())
            {
                sbGuid.Append(bytByte.ToString("X2"));
            }

            return sbGuid.ToString();
        }

        /// <summary>
        /// Reverses GuidToString by parsing two hex digits per byte and passing the bytes to the
        /// Guid constructor, which uses the same byte order, so the round trip returns the original
        /// GUID. The constructor needs exactly 16 bytes, so only 32-character strings succeed, and
        /// a string of odd length throws in Substring.
        /// </summary>
        Guid StringToGuid(string strGuid)
        {
            List<byte> lstByteList = new List<byte>();

            for (int intPos = 0; intPos <= strGuid.Length - 1; intPos += 2)
            {
                lstByteList.Add(System.Byte.Parse(strGuid.Substring(intPos, 2), System.Globalization.NumberStyles.HexNumber));
            }

            return new Guid(lstByteList.ToArray());
        }

        #endregion
        #region DISPOSE FUNCTIONS

        /// <summary>
        /// Stops the listener by setting the exit event, then blocks until the thread sets
        /// m_mreThreadExited, which can take up to one 500 ms poll; after that both events are
        /// disposed. Only the managed path does any work, but the disposed flag is set either way,
        /// so a later call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_blnDisposed)
            {
                if (disposing)
                {
                    // Stop listeners
                    if (m_tListenThread != null)
                    {
                        // Signal client thread to exit and wait for it
                        m_mreExitThread.Set();
                        // The wait must come before the events are disposed, because the thread
                        // still sets m_mreThreadExited as its last step.
                        m_mreThreadExited.WaitOne();

                        // Discard event handles
                        m_mreExitThread.Dispose();
                        m_mreThreadExited.Dispose();
                        m_mreExitThread = null;
                        m_mreThreadExited = null;

                        // Discard thread
                        m_tListenThread = null;
                    }
                }
            }

            m_blnDisposed = true;
        }

        /// <summary>
        /// Runs the managed teardown, then tells the runtime that no finalization is needed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #region EVENTS

        public delegate void SyncStartEventHandler(object sender, SyncStartEventArgs e);
        /// <summary>
        /// Carries the peer endpoint; for Bluetooth sessions this is IPAddress.Any with the server
        /// port rather than a real peer.
        /// </summary>
        public class SyncStartEventArgs
        {
            public IPEndPoint Client { get; }
            public SyncStartEventArgs(IPEndPoint ieClient)
            {
                Client = ieClient;
            }
        }

        public delegate void SyncProgressEventHandler(object sender, SyncProgressEventArgs e);
        /// <summary>
        /// Section names the stage, sometimes with counts such as Products (1000 of 2500); Status
        /// holds the action text.
        /// </summary>
        public class SyncProgressEventArgs
        {
            public string Section { get; }
            public string Status { get; }

            public SyncProgressEventArgs(string strSection, string strStatus)
            {
                Section = strSection;
                Status = strStatus;
            }
        }

        public delegate void SyncFinishEventHandler(object sender, SyncFinishEventArgs e);
        /// <summary>
        /// ReloadRequired is true when the session ran any command that sets the reload flag and
        /// the command loop returned normally.
        /// </summary>
        public class SyncFinishEventArgs
        {
            public bool ReloadRequired { get; }
            public SyncFinishEventArgs(bool blnReloadRequired)
            {
                ReloadRequired = blnReloadRequired;
            }
        }
        #endregion
    }
}
