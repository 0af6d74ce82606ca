using System;
using RetailMobility.Databases.Models;
using RetailMobility.Helpers;
using RetailMobility.Helpers.Printing;
using RetailMobility.Models;
using FreshMvvm;
using Xamarin.Forms;

namespace RetailMobility.ViewModels
{
    /// <summary>
    /// View Model for the Settings.
    /// </summary>
    public class SettingsPageModel : BasePageModel
    {
        #region Models

        #region Variables
        /// <summary>
        /// Whether or not to disable the Print Button.
        /// </summary>
        private bool m_blnIsDisablePrintButton = AppSettings.IsDisablePrintButton;
        /// <summary>
        /// Whether or not to print the barcodes.
        /// </summary>
        private bool m_blnIsPrintBarcode = AppSettings.IsPrintBarcode;
        /// <summary>
        /// Whether or not to print the descriptions.
        /// </summary>
        private bool m_blnIsPrintDesc = AppSettings.IsPrintDesc;
        /// <summary>
        /// Whether or not to print the PLU.
        /// </summary>
        private bool m_blnIsPrintPlu = AppSettings.IsPrintPlu;
        /// <summary>
        /// Whether or not to print conditions.
        /// </summary>
        private bool m_blnIsPrintCond = AppSettings.IsPrintCond;
        /// <summary>
        /// Whether or not to print flags.
        /// </summary>
        private bool m_blnIsPrintFlags = AppSettings.IsPrintFlags;
        /// <summary>
        /// Whether or not to print the date.
        /// </summary>
        private bool m_blnIsPrintDate = AppSettings.IsPrintDate;

        /// <summary>
        /// Each field is read from AppSettings once, when the page model is built. Changes made to
        /// AppSettings elsewhere afterwards are not picked up by these fields.
        /// </summary>
        private bool m_blnUseCompressedBitmap = AppSettings.UseCompressedBitmap;

        // BT Printing
        private bool m_blnLimitPacketSize = AppSettings.LimitPacketSize;
        /// <summary>
        /// No range check is applied here or in the setter. Whatever value is bound is stored as
        /// the packet limit, including zero or a negative number.
        /// </summary>
        private int m_intMaxPacketSize = AppSettings.MaxPacketSize;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets whether or not the Print Button should be disabled.
        /// </summary>
        public bool IsDisablePrintButton
        {
            get { return m_blnIsDisablePrintButton; }
            // The setters below follow the same rule: every field is saved to AppSettings as soon
            // as SetValue returns true. A toggle therefore takes effect without the Save command,
            // and setting a value to what it already holds writes nothing.
            set { if (SetValue(ref m_blnIsDisablePrintButton, value)) DoSaveCommand(); }
        }
        /// <summary>
        /// Gets or sets whether or not the Barcodes should be printed.
        /// </summary>
        public bool IsPrintBarcode
        {
            get { return m_blnIsPrintBarcode; }
            set { if (SetValue(ref m_blnIsPrintBarcode, value)) DoSaveCommand(); }
        }
        /// <summary>
        /// Gets or sets whether or not the Descriptions should be printed.
        /// </summary>
        public bool IsPrintDesc
        {
            get { return m_blnIsPrintDesc; }
            set { if (SetValue(ref m_blnIsPrintDesc, value)) DoSaveCommand(); }
        }
        /// <summary>
        /// Gets or sets whether or not the PLUs shoud be printed.
        /// </summary>
        public bool IsPrintPlu
        {
            get { return m_blnIsPrintPlu; }
            set { if (SetValue(ref m_blnIsPrintPlu, value)) DoSaveCommand(); }
        }
        /// <summary>
        /// Gets or sets whether or not the conditions should be printed.
        /// </summary>
        public bool IsPrintCond
        {
            get { return m_blnIsPrintCond; }
            set { if (SetValue(ref m_blnIsPrintCond, value)) DoSaveCommand(); }
        }
        /// <summary>
        /// Gets or sets whether or not the flags should be printed.
        /// </summary>
        public bool IsPrintFlags
        {
            get { return m_blnIsPrintFlags; }
            set { if (SetValue(ref m_blnIsPrintFlags, value)) DoSaveCommand(); }
        }
        /// <summary>
        /// Gets or sets whether or not the dates should be printed.
        /// </summary>
        public bool IsPrintDate
        {
            get { return m_blnIsPrintDate; }
            set { if (SetValue(ref m_blnIsPrintDate, value)) DoSaveCommand(); }
        }
        /// <summary>
        /// These read-only properties read AppSettings on every get and have no backing field. They
        /// raise no change notification, so the UI only shows new values when it rebinds.
        /// </summary>
        public string DeviceName => AppSettings.DeviceName;
        public string DeviceID => AppSettings.DeviceID.ToString();
        public PrinterLanguageEnum PrinterLanguage => AppSettings.PrinterLanguage;
        public string LabelPrinterMACAddress => AppSettings.LabelPrinterMac;
        public bool UseCompressedBitmap
        {
            get { return m_blnUseCompressedBitmap; }
            set { if (SetValue(ref m_blnUseCompressedBitmap, value)) DoSaveCommand(); }
        }

        // BT Printing
        /// <summary>
        /// Gets or sets whether or not the application should limit the packet size.
        /// </summary>
        public bool LimitPacketSize
        {
            get { return m_blnLimitPacketSize; }
            set { if (SetValue(ref m_blnLimitPacketSize, value)) DoSaveCommand(); }
        }
        /// <summary>
        /// Gets or sets the maximum packet size.
        /// </summary>
        public int MaxPacketSize
        {
            get { return m_intMaxPacketSize; }
            // The stored value only matters to the printing code when LimitPacketSize is true.
            // Both values are saved together, so turning the limit off keeps the last size.
            set { if (SetValue(ref m_intMaxPacketSize, value)) DoSaveCommand(); }
        }
        #endregion
        #endregion

        #region Commands

        // Save Command
        public Command SaveCommand { get; }
        public Command ShowStackTraceCommand { get; }
        #endregion

        #region Constructor
        /// <summary>
        /// Initialises a new instance of the <see cref="SettingsPageModel"/> class.
        /// </summary>
        public SettingsPageModel()
        {
            SaveCommand = new Command(DoSaveCommand);
            ShowStackTraceCommand = new Command(DoShowStackTraceCommand);
        }
        #endregion

        #region Command Functions
        /// <summary>
        /// This is async void because it is a Command handler. A failure while pushing the page is
        /// not caught here.
        /// </summary>
        private async void DoShowStackTraceCommand()
        {
            await CoreMethods.PushPageModel<StackTraceLogsPageModel>();
        }
        /// <summary>
        /// Saves all current values to the AppSettings.
        /// </summary>
        private void DoSaveCommand()
        {
            AppSettings.IsDisablePrintButton = IsDisablePrintButton;
            AppSettings.IsPrintBarcode = IsPrintBarcode;
            AppSettings.IsPrintDesc = IsPrintDesc;
            AppSettings.IsPrintPlu = IsPrintPlu;
            AppSettings.IsPrintCond = IsPrintCond;
            AppSettings.IsPrintFlags = IsPrintFlags;
            AppSettings.IsPrintDate = IsPrintDate;

            // BT
            AppSettings.UseCompressedBitmap = UseCompressedBitmap;
            AppSettings.LimitPacketSize = LimitPacketSize;
            AppSettings.MaxPacketSize = MaxPacketSize;
        }
        #endregion
    }
}
