using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using RetailMobility.Databases.Models;

namespace RetailMobility.ViewModels
{
    /// <summary>
    /// Represents the back-end logic of the home screen.
    /// </summary>
    public class MainPageModel : BasePageModel
    {
        /// <summary>
        /// Indicates whether there is stock-levels data that needs to be uploaded
        /// (displayed as alert badge next to the Stocktake button.)
        /// </summary>
        private bool m_blnUploadRequired;

        /// <summary>
        /// The change is raised only when the value actually differs, which avoids needless redraws
        /// of the badge on every check.
        /// </summary>
        public bool UploadRequired
        {
            get { return m_blnUploadRequired; }
            set
            {
                if (m_blnUploadRequired != value)
                {
                    m_blnUploadRequired = value;
                    RaisePropertyChanged("UploadRequired");
                }
            }
        }

        /// <summary>
        /// Gets the command for opening Stocktake transaction list.
        /// </summary>
        public Command StocktakeCommand { get; }

        /// <summary>
        /// Gets the command for opening Stocktake History.
        /// </summary>
        public Command StocktakeHistoryCommand { get; }

        /// <summary>
        /// Gets the command for opening Label Printing page.
        /// </summary>
        public Command LabelPrintingCommand { get; }

        /// <summary>
        /// Gets the command for opening Settings page.
        /// </summary>
        public Command SettingsCommand { get; }

        /// <summary>
        /// Gets the command for opening Bluetooth Sync page.
        /// </summary>
        public Command BluetoothSyncCommand { get; }

        /// <summary>
        /// Initializes a new instance of the RetailMobility.ViewModels.MainPageModel class.
        /// </summary>
        public MainPageModel()
        {
            // Assign commands.
            StocktakeCommand = new Command(DoStocktakeCommand);
            StocktakeHistoryCommand = new Command(DoStocktakeHistoryCommand);
            LabelPrintingCommand = new Command(DoLabelPrintingCommand);
            SettingsCommand = new Command(DoSettingsCommand);
            BluetoothSyncCommand = new Command(DoBluetoothSyncCommand);
        }

        #region =========== Command handlers ==============

        /// <summary>
        /// Displays the Stocktake transaction list.
        /// </summary>
        private async void DoStocktakeCommand()
        {
            try
            {
                ScreenLoading("Please Wait...", true);
                // The short yield lets the loading overlay render before the page push starts; the
                // other navigation commands use the same pattern.
                await Task.Delay(10);
                await CoreMethods.PushPageModel<StocktakePageModel>(true);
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

        /// <summary>
        /// Displays the Stocktake history screen.
        /// </summary>
        private async void DoStocktakeHistoryCommand()
        {
            try
            {
                ScreenLoading("Please Wait...", true);
                await Task.Delay(10);
                await CoreMethods.PushPageModel<StocktakeHistoryPageModel>(true);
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

        /// <summary>
        /// Starts the label printing page
        /// </summary>
        private async void DoLabelPrintingCommand()
        {
            try
            {
                ScreenLoading("Please Wait...", true);
                await Task.Delay(10);
                await CoreMethods.PushPageModel<LabelPrintingPageModel>(true);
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

        /// <summary>
        /// Starts the settings page
        /// </summary>
        private async void DoSettingsCommand()
        {
            try
            {
                ScreenLoading("Please Wait...", true);
                await Task.Delay(10);
                await CoreMethods.PushPageModel<SettingsPageModel>(true);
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

        /// <summary>
        /// Starts the Bluetooth sync page
        /// </summary>
        private async void DoBluetoothSyncCommand()
        {
            try
            {
                ScreenLoading("Please Wait...", true);
                await Task.Delay(10);
                await CoreMethods.PushPageModel<BluetoothSyncPageModel>(true);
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
        #endregion


        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            UpdateUploadStatus();
        }

        /// <summary>
        /// The badge is rechecked only when the sync reports that data changed.
        /// </summary>
        protected override void OnSyncCompleted(bool blnReloadRequired)
        {
            if (blnReloadRequired)
            {
                UpdateUploadStatus();
            }
        }

        /// <summary>
        /// Clears any loading overlay left over from navigation, since this page does no loading of
        /// its own here.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            ScreenFinished();
        }

        /// <summary>
        /// Updates the "UploadRequired" property which determines whether the screen
        /// should be displaying an alert icon next to the Stocktake button.
        /// </summary>
        private async void UpdateUploadStatus()
        {
            // Scans every stock-level record and stops at the first one not uploaded. An empty
            // table means no badge is shown.
            bool blnUploadRequired;
            try
            {
                blnUploadRequired = false;
                foreach (DBStockLevels sldRecord in await App.Database.GetStockLevels())
                {
                    if (!sldRecord.Uploaded)
                    {
                        blnUploadRequired = true;
                        break;
                    }
                }
                // The property is set on the main thread because the database await may resume on
                // another thread and the bound badge is UI.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.UploadRequired = blnUploadRequired;
                });
            }
            catch
            {
            }
           
        }
    }
}
