/*
 * Provides the shared base for page models: busy state, loading text, enabled state, title and
 * heading, all with change notification, plus commands for update checks, settings and exit. Pages
 * call ScreenLoading before long work and ScreenFinished after it. While a page is visible it
 * listens to the global sync server, and each sync event is queued to the main thread. A separate
 * syncing flag then overrides the busy, enabled and loading-text values, so the page's own
 * settings are kept and shown again once the sync ends. Subclasses react through OnSyncStarting
 * and OnSyncCompleted.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using FreshMvvm;

using RetailMobility.Helpers;
using RetailMobility.Helpers.Network;
using RetailMobility.Updating;
using RetailMobility.PlatformSpecific;

namespace RetailMobility.ViewModels
{
    public class BasePageModel : FreshBasePageModel
    {
        /// <summary>
        /// The page's own loading text, shown only while no sync is running; m_strSyncText is shown
        /// in its place during a sync.
        /// </summary>
        private string m_strLoadingText = "Loading ...";
        private string m_strSyncText = string.Empty;

        private bool m_blnIsBusy = false;
        private bool m_blnIsSyncing = false;

        /// <summary>
        /// Reads true while either flag is set. While syncing, the setter stores the page's flag
        /// but raises nothing, since the value read stays true; a false set mid-sync shows up when
        /// SetSyncState ends the sync and raises IsBusy.
        /// </summary>
        public bool IsBusy
        {
            get { return m_blnIsSyncing || m_blnIsBusy; }
            set
            {
                if (!object.Equals(m_blnIsBusy, value))
                {
                    m_blnIsBusy = value;
                    if (!m_blnIsSyncing)
                        RaisePropertyChanged(nameof(IsBusy));
                }
            }
        }

        /// <summary>
        /// Follows the IsBusy pattern: text a page sets during a sync is stored silently and
        /// becomes visible once the sync text is dropped.
        /// </summary>
        public string LoadingText
        {
            get { return m_blnIsSyncing ? m_strSyncText : m_strLoadingText; }
            set
            {
                if (!object.Equals(m_strLoadingText, value))
                {
                    m_strLoadingText = value;
                    if (!m_blnIsSyncing)
                        RaisePropertyChanged(nameof(LoadingText));
                }
            }
        }

        public bool IsWindowsPhone { get { return Device.RuntimePlatform == "UWP"; } }
        /// <summary>
        /// iOS gets a larger top inset than the other platforms; the other sides are 10 everywhere.
        /// </summary>
        public Thickness MyPadding
        {
            get
            {
                if (Device.RuntimePlatform == "iOS")
                    return new Thickness(10, 25, 10, 10);
                return new Thickness(10, 10, 10, 10);
            }
        }

        public string AppVersion { get { return Xamarin.Essentials.AppInfo.VersionString; } }

        private string m_strTitle = string.Empty;
        public string Title
        {
            get { return m_strTitle; }
            set
            {
                if (!object.Equals(m_strTitle, value))
                {
                    m_strTitle = value;
                    RaisePropertyChanged(nameof(Title));
                }
            }
        }

        private string m_strHeading = string.Empty;
        public string Heading
        {
            get { return m_strHeading; }
            set
            {
                if (!object.Equals(m_strHeading, value))
                {
                    m_strHeading = value;
                    RaisePropertyChanged(nameof(Heading));
                }
            }
        }

        private bool m_blnIsPageEnabled = true;
        /// <summary>
        /// A running sync forces this to false whatever the page set, and the page's own value
        /// returns when the sync ends.
        /// </summary>
        public bool IsPageEnabled
        {
            get { return !m_blnIsSyncing && m_blnIsPageEnabled; }
            set
            {
                if (!object.Equals(m_blnIsPageEnabled, value))
                {
                    m_blnIsPageEnabled = value;
                    if (!m_blnIsSyncing)
                        RaisePropertyChanged(nameof(IsPageEnabled));
                }
            }
        }

        public BasePageModel()
        {
            CheckForUpdateCommand = new Command(DoCheckForUpdate);
            CloseAppCommand = new Command(Close);
            SettingsCommand = new Command(Settings);
        }

        /// <summary>
        /// Stores the value and notifies only when it differs, and returns whether it did; the
        /// compiler attribute fills in the calling property's name.
        /// </summary>
        protected bool SetValue<T>(ref T tStore, T tValue, [System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            if (!object.Equals(tStore, tValue))
            {
                tStore = tValue;
                RaisePropertyChanged(propertyName);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the text first, then disables the page and marks it busy. Passing false for
        /// blnEnableNav hides the back button until ScreenFinished.
        /// </summary>
        protected void ScreenLoading(string strMessage = "Loading...", bool blnEnableNav = true)
        {
            LoadingText = strMessage;
            IsPageEnabled = false;
            IsBusy = true;

            NavigationPage.SetHasBackButton(CurrentPage, blnEnableNav);
        }

        /// <summary>
        /// The back button is shown again whatever blnEnableNav was passed to ScreenLoading.
        /// </summary>
        protected void ScreenFinished()
        {
            IsPageEnabled = true;
            IsBusy = false;

            NavigationPage.SetHasBackButton(CurrentPage, true);
        }

        public Command CloseAppCommand { get; }
        private async void Close()
        {
            // The exit request reaches the platform only on Android, and only after a Yes answer.
            if (await this.CoreMethods.DisplayAlert("Alert", "Are you sure you wish to exit the app?", "Yes", "No"))
            {
                if (Device.RuntimePlatform == "Android")
                {
                    DependencyService.Get<IAndroidMethods>().CloseApp();
                }
            }
        }

        public Command SettingsCommand { get; }
        private async void Settings()
        {
            try
            {
                // Awaiting the short delay hands control back before the push, so the queued
                // busy-state changes can be handled first; the finally block clears that state
                // whether or not the push throws.
                ScreenLoading("Please Wait...");
                await Task.Delay(10);
                await CoreMethods.PushPageModel<ViewModels.SettingsPageModel>();
            }
            catch (Exception ex)
            {
                await CoreMethods.DisplayAlert("Error", ex.Message, "Ok");
            }
            finally
            {
                ScreenFinished();
            }
        }

        public Command CheckForUpdateCommand { get; }
        private async void DoCheckForUpdate()
        {
            // A true result offers the update page, pushed on the main page's navigation; a false
            // result reports that no newer version exists.
            if (await UpdateManager.CheckForUpdates())
            {
                if (await CoreMethods.DisplayAlert("Update", "There is an update available! Do you wish to install?", "Yes", "No"))
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new UpdateManager.UpdateUIPage());
                }
            }
            else
            {
                await CoreMethods.DisplayAlert("Update", "You are already using the latest version.", "Ok");
            }
        }

        #region Sync
        /// <summary>
        /// Hooks for subclasses that run on the main thread: OnSyncStarting runs before the sync
        /// state is set, and OnSyncCompleted runs after it is cleared, receiving the finish's
        /// reload flag.
        /// </summary>
        protected virtual void OnSyncStarting() { }
        protected virtual void OnSyncCompleted(bool blnReloadRequired) { }

        /// <summary>
        /// Handlers are attached per appearance and removed on disappearing, so a hidden page never
        /// reacts to sync events until it appears again.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            Globals.SyncServer.SyncStart += Sync_SyncStart;
            Globals.SyncServer.SyncProgress += Sync_SyncProgress;
            Globals.SyncServer.SyncFinish += Sync_SyncFinish;

            // A sync already running when the page appears is replayed as a start so the page
            // shows it; the null args are not read by the handler. One that finished while the
            // page was hidden is replayed as a finish, with a reload as the data may have changed.
            if (Globals.SyncServer.IsActive)
                Sync_SyncStart(Globals.SyncServer, null);
            else if (m_blnIsSyncing)
                Sync_SyncFinish(Globals.SyncServer, new SyncServer.SyncFinishEventArgs(true));
        }

        /// <summary>
        /// Removes the three handlers but leaves m_blnIsSyncing unchanged, so the next appearance
        /// can detect a sync that finished while the page was hidden.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            Globals.SyncServer.SyncStart -= Sync_SyncStart;
            Globals.SyncServer.SyncProgress -= Sync_SyncProgress;
            Globals.SyncServer.SyncFinish -= Sync_SyncFinish;
        }

        /// <summary>
        /// Each handler queues its work to the main thread, so the hooks and the property changes
        /// they raise run there.
        /// </summary>
        private void Sync_SyncStart(Object sender, SyncServer.SyncStartEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                OnSyncStarting();
                SetSyncState(true, "Communicating with server...");
            });
        }

        private void Sync_SyncProgress(Object sender, SyncServer.SyncProgressEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SetSyncState(true, e.Status);
            });
        }

        private void Sync_SyncFinish(Object sender, SyncServer.SyncFinishEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                SetSyncState(false, string.Empty);
                OnSyncCompleted(e.ReloadRequired);
            });
        }

        /// <summary>
        /// Changes the sync state and raises only what changed. A flip of the flag raises IsBusy,
        /// IsPageEnabled and LoadingText and takes the new text. While syncing, a differing text
        /// alone raises LoadingText. For example, a start raises all three, a progress with a new
        /// status raises only LoadingText, and a finish clears the text and raises all three again.
        /// A false call made while not syncing changes nothing.
        /// </summary>
        private void SetSyncState(bool blnIsSyncing, string strSyncText)
        {
            bool blnNotifyProperties = false;
            if (!object.Equals(m_blnIsSyncing, blnIsSyncing))
            {
                m_blnIsSyncing = blnIsSyncing;
                RaisePropertyChanged(nameof(IsBusy));
                RaisePropertyChanged(nameof(IsPageEnabled));
                blnNotifyProperties = true;
            }
            if (blnNotifyProperties || (m_blnIsSyncing && !object.Equals(m_strSyncText, strSyncText)))
            {
                m_strSyncText = strSyncText;
                RaisePropertyChanged(nameof(LoadingText));
            }
        }
        #endregion
    }
}
