// Stand-in for the Android device and the Xamarin.Forms Android platform: it starts the real App
// on a UI thread of its own (what MainActivity does), shows its navigation page's current page
// (platform enabled, Appearing and Disappearing as the page changes), answers alerts, and takes the
// commands a user gives with the touch screen, keypad and scanner trigger.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Honeywell.AIDC.CrossPlatform;
using RetailMobility.Helpers;
using RetailMobility.PlatformSpecific;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RetailMobility.Host
{
    /// <summary>
    /// The host device. Run executes one command and answers the screen as text.
    /// </summary>
    public sealed class HostDevice : IDisposable
    {
        private readonly BlockingCollection<Action> m_bcQueue = new BlockingCollection<Action>();
        private readonly List<string> m_lstLog = new List<string>();
        private readonly ScreenRenderer m_srRenderer;
        private Thread m_tUiThread;
        private int m_intPending;
        private long m_lngProcessed;
        private App m_appApplication;
        private Page m_pgShown;
        private AlertArguments m_aaQuestion;
        private volatile bool m_blnQuitting;

        /// <summary>
        /// Whether the app has closed.
        /// </summary>
        public bool HasQuit { get; private set; }

        public bool IsUiThread => Thread.CurrentThread == m_tUiThread;

        /// <summary>
        /// A device whose data lives under the given folder (as XDG_DATA_HOME), or where the
        /// environment says when none is given.
        /// </summary>
        public HostDevice(string strDataFolder = null)
        {
            if (strDataFolder != null)
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", strDataFolder);
            m_srRenderer = new ScreenRenderer(this);
        }

        /// <summary>
        /// Starts the UI thread, the platform and the app, and shows its first page.
        /// </summary>
        public void Start()
        {
            // Timers and database calls finish on pool threads; keep enough of them that a blocked
            // caller never delays the app's own continuations.
            ThreadPool.SetMinThreads(16, 16);

            m_tUiThread = new Thread(UiLoop) { Name = "UI thread", IsBackground = true };
            m_tUiThread.Start();

            Invoke(() =>
            {
                Device.PlatformServices = new HostPlatformServices(this);

                var hrResources = new HostResources();
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(hrResources);
                DependencyService.RegisterSingleton<IDeserializer>(hrResources);

                var hdsServices = new HostDeviceServices(this);
                DependencyService.RegisterSingleton<IAndroidMethods>(hdsServices);
                DependencyService.RegisterSingleton<IAudioNotifications>(hdsServices);
                DependencyService.RegisterSingleton<IAppUpdate>(hdsServices);
                DependencyService.RegisterSingleton<IVersionService>(hdsServices);
                DependencyService.RegisterSingleton<IBluetoothClient>(new HostBluetoothClient(this));

                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);

                Directory.CreateDirectory(Globals.AppDataPath);
                m_appApplication = new App();
                m_appApplication.SendStart();
            });
            Settle();
        }

        private void UiLoop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiSynchronizationContext(this));

            foreach (Action actWork in m_bcQueue.GetConsumingEnumerable())
            {
                try
                {
                    actWork();
                    if (!m_blnQuitting)
                        UpdateShownPage();
                }
                catch (Exception e)
                {
                    Log("error: " + e.GetType().Name + ": " + e.Message);
                }
                finally
                {
                    Interlocked.Increment(ref m_lngProcessed);
                    Interlocked.Decrement(ref m_intPending);
                }
            }
        }

        /// <summary>
        /// Queues work for the UI thread.
        /// </summary>
        public void Post(Action actWork)
        {
            Interlocked.Increment(ref m_intPending);
            try
            {
                m_bcQueue.Add(actWork);
            }
            catch (InvalidOperationException)
            {
                // The app has closed; work posted after that is dropped.
                Interlocked.Decrement(ref m_intPending);
            }
        }

        /// <summary>
        /// Runs work on the UI thread and waits for it.
        /// </summary>
        public void Invoke(Action actWork)
        {
            if (IsUiThread)
            {
                actWork();
                return;
            }

            Exception eFailure = null;
            using (var mreDone = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { actWork(); }
                    catch (Exception e) { eFailure = e; }
                    finally { mreDone.Set(); }
                });
                while (!mreDone.Wait(100))
                {
                    if (m_bcQueue.IsCompleted)
                        return;
                }
            }
            if (eFailure != null)
                throw eFailure;
        }

        /// <summary>
        /// Waits until the UI thread has had nothing to do for a while.
        /// </summary>
        public void Settle(int intQuietMs = 250)
        {
            DateTime dtGiveUp = DateTime.UtcNow.AddSeconds(30);
            while (DateTime.UtcNow < dtGiveUp && !m_bcQueue.IsCompleted)
            {
                long lngBefore = Interlocked.Read(ref m_lngProcessed);
                Thread.Sleep(intQuietMs);
                if (Volatile.Read(ref m_intPending) == 0 && Interlocked.Read(ref m_lngProcessed) == lngBefore)
                    return;
            }
        }

        /// <summary>
        /// Notes something the device did (an alert, a sound, a print); shown before the next screen.
        /// </summary>
        public void Log(string strLine)
        {
            lock (m_lstLog)
                m_lstLog.Add(strLine);
        }

        /// <summary>
        /// Runs one command and answers the screen after it.
        /// </summary>
        public string Run(string strCommand)
        {
            if (!HasQuit)
            {
                Invoke(() => Execute(strCommand.Trim()));
                Settle();
            }
            return Screen();
        }

        /// <summary>
        /// What happened since the last screen, then the shown page as text.
        /// </summary>
        public string Screen()
        {
            string strLog;
            lock (m_lstLog)
            {
                strLog = m_lstLog.Count > 0 ? string.Join(Environment.NewLine, m_lstLog) + Environment.NewLine : string.Empty;
                m_lstLog.Clear();
            }

            if (HasQuit || m_blnQuitting)
                return strLog + "(app closed)" + Environment.NewLine;

            string strScreen = null;
            Invoke(() => strScreen = m_srRenderer.Render(m_pgShown));
            if (m_aaQuestion != null)
                strScreen += "? " + m_aaQuestion.Title + ": " + m_aaQuestion.Message + " (yes: " + m_aaQuestion.Accept + ", no: " + m_aaQuestion.Cancel + ")" + Environment.NewLine;
            return strLog + strScreen;
        }

        private void Execute(string strCommand)
        {
            string[] astrParts = strCommand.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string strVerb = astrParts.Length > 0 ? astrParts[0].ToLowerInvariant() : string.Empty;

            if (m_aaQuestion != null && strVerb != "quit")
            {
                if (strVerb == "yes" || strVerb == "no")
                {
                    AlertArguments aaQuestion = m_aaQuestion;
                    m_aaQuestion = null;
                    aaQuestion.SetResult(strVerb == "yes");
                }
                else if (strVerb != string.Empty)
                {
                    Log("answer the question first: yes or no");
                }
                return;
            }

            switch (strVerb)
            {
                case "":
                    break;
                case "tap":
                    m_srRenderer.Tap(ItemNumber(astrParts));
                    break;
                case "type":
                case "key":
                    m_srRenderer.Type(ItemNumber(astrParts), astrParts.Length > 2 ? astrParts[2] : string.Empty, strVerb == "type");
                    break;
                case "toggle":
                    m_srRenderer.Toggle(ItemNumber(astrParts));
                    break;
                case "scan":
                    string strData = strCommand.Substring(4).Trim();
                    if (BarcodeReader.FeedScan(strData, "Code128") == 0)
                        Log("scan: no reader is open");
                    break;
                case "back":
                    Back();
                    break;
                case "quit":
                    Quit();
                    break;
                default:
                    Log("commands: tap N, type N TEXT, key N TEXT, toggle N, scan DATA, back, quit");
                    break;
            }
        }

        private static int ItemNumber(string[] astrParts)
        {
            return astrParts.Length > 1 && int.TryParse(astrParts[1], out int intNumber) ? intNumber : -1;
        }

        /// <summary>
        /// The back key: pops the page, or closes the app on the first page.
        /// </summary>
        private void Back()
        {
            if (m_pgShown != null && !NavigationPage.GetHasBackButton(m_pgShown))
            {
                Log("back: not available now");
                return;
            }
            if (!m_appApplication.MainPage.SendBackButtonPressed())
                Quit();
        }

        /// <summary>
        /// Closes the app as Android destroys the activity: the sync and discovery servers stop
        /// and the UI thread ends.
        /// </summary>
        public void Quit()
        {
            if (m_blnQuitting)
                return;
            m_blnQuitting = true;

            Post(() =>
            {
                m_pgShown?.SendDisappearing();
                Globals.Uninitialize();
                MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
                HasQuit = true;
                Log("app closed");
                m_bcQueue.CompleteAdding();
            });
        }

        /// <summary>
        /// Shows the navigation page's current page when it has changed.
        /// </summary>
        private void UpdateShownPage()
        {
            if (!(m_appApplication?.MainPage is NavigationPage npNavigation))
                return;

            npNavigation.IsPlatformEnabled = true;
            Page pgCurrent = npNavigation.CurrentPage;
            if (pgCurrent == m_pgShown)
                return;

            Page pgPrevious = m_pgShown;
            m_pgShown = pgCurrent;
            pgPrevious?.SendDisappearing();
            m_srRenderer.Hook(pgCurrent);
            pgCurrent.IsPlatformEnabled = true;
            pgCurrent.SendAppearing();
        }

        private void OnAlert(Page pgSender, AlertArguments aaAlert)
        {
            if (aaAlert.Accept == null)
            {
                Log("alert: " + aaAlert.Title + ": " + aaAlert.Message + " [" + aaAlert.Cancel + "]");
                aaAlert.SetResult(false);
            }
            else
            {
                m_aaQuestion = aaAlert;
            }
        }

        public void Dispose()
        {
            if (m_tUiThread == null)
                return;
            Quit();
            m_tUiThread.Join(TimeSpan.FromSeconds(30));
            m_tUiThread = null;
        }
    }
}
