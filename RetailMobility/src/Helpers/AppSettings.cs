using System;
using RetailMobility.Helpers.Printing;
using Valtatia.RetailMobility.LabelLayout;
using Xamarin.Forms;

namespace RetailMobility.Helpers
{
    /// <summary>
    /// The app's settings, kept across restarts in Application.Current.Properties and saved on each
    /// set. The defaults render a readable 2-inch label at 203 dpi.
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// Identifies this device to the PC; made once, then kept.
        /// </summary>
        public static Guid DeviceID
        {
            get
            {
                Guid gDeviceID = GetValue(nameof(DeviceID), Guid.Empty);
                if (gDeviceID == Guid.Empty)
                {
                    gDeviceID = Guid.NewGuid();
                    SetValue(nameof(DeviceID), gDeviceID);
                }
                return gDeviceID;
            }
        }

        /// <summary>
        /// Name the device reports to the PC
        /// </summary>
        public static string DeviceName
        {
            get { return GetValue(nameof(DeviceName), "RetailMobility"); }
            set { SetValue(nameof(DeviceName), value); }
        }

        /// <summary>
        /// Wire protocol of the label printer
        /// </summary>
        public static PrinterLanguageEnum PrinterLanguage
        {
            get { return (PrinterLanguageEnum)GetValue(nameof(PrinterLanguage), (int)PrinterLanguageEnum.ZPL); }
            set { SetValue(nameof(PrinterLanguage), (int)value); }
        }

        /// <summary>
        /// Bluetooth address of the label printer
        /// </summary>
        public static string LabelPrinterMac
        {
            get { return GetValue(nameof(LabelPrinterMac), string.Empty); }
            set { SetValue(nameof(LabelPrinterMac), value); }
        }

        /// <summary>
        /// Resolution of the label printer across the label
        /// </summary>
        public static int LabelPrinterDpiX
        {
            get { return GetValue(nameof(LabelPrinterDpiX), 203); }
            set { SetValue(nameof(LabelPrinterDpiX), value); }
        }

        /// <summary>
        /// Resolution of the label printer along the label
        /// </summary>
        public static int LabelPrinterDpiY
        {
            get { return GetValue(nameof(LabelPrinterDpiY), 203); }
            set { SetValue(nameof(LabelPrinterDpiY), value); }
        }

        /// <summary>
        /// Width of the label in dots
        /// </summary>
        public static int LabelWidthDots
        {
            get { return GetValue(nameof(LabelWidthDots), 400); }
            set { SetValue(nameof(LabelWidthDots), value); }
        }

        /// <summary>
        /// Height of the label in dots
        /// </summary>
        public static int LabelHeightDots
        {
            get { return GetValue(nameof(LabelHeightDots), 240); }
            set { SetValue(nameof(LabelHeightDots), value); }
        }

        /// <summary>
        /// Tear-off adjustment in dots
        /// </summary>
        public static int LabelTearOffDistance
        {
            get { return GetValue(nameof(LabelTearOffDistance), 0); }
            set { SetValue(nameof(LabelTearOffDistance), value); }
        }

        /// <summary>
        /// Black mark offset in dots
        /// </summary>
        public static int LabelBlackMarkOffset
        {
            get { return GetValue(nameof(LabelBlackMarkOffset), 0); }
            set { SetValue(nameof(LabelBlackMarkOffset), value); }
        }

        /// <summary>
        /// Print darkness of the label printer
        /// </summary>
        public static int LabelPrinterTone
        {
            get { return GetValue(nameof(LabelPrinterTone), 15); }
            set { SetValue(nameof(LabelPrinterTone), value); }
        }

        /// <summary>
        /// Print speed of the label printer
        /// </summary>
        public static int LabelPrinterSpeed
        {
            get { return GetValue(nameof(LabelPrinterSpeed), 4); }
            set { SetValue(nameof(LabelPrinterSpeed), value); }
        }

        /// <summary>
        /// Font size of the price
        /// </summary>
        public static float LabelPriceFontSize
        {
            get { return GetValue(nameof(LabelPriceFontSize), 24f); }
            set { SetValue(nameof(LabelPriceFontSize), value); }
        }

        /// <summary>
        /// Font size of the description
        /// </summary>
        public static float LabelDescriptionFontSize
        {
            get { return GetValue(nameof(LabelDescriptionFontSize), 10f); }
            set { SetValue(nameof(LabelDescriptionFontSize), value); }
        }

        /// <summary>
        /// Font size of the code line
        /// </summary>
        public static float LabelCodeFontSize
        {
            get { return GetValue(nameof(LabelCodeFontSize), 8f); }
            set { SetValue(nameof(LabelCodeFontSize), value); }
        }

        /// <summary>
        /// Number of digits for the dollar value
        /// </summary>
        public static int LabelPriceDollarDigits
        {
            get { return GetValue(nameof(LabelPriceDollarDigits), 3); }
            set { SetValue(nameof(LabelPriceDollarDigits), value); }
        }

        /// <summary>
        /// Maximum width of the description in dots
        /// </summary>
        public static int LabelDescriptionWidth
        {
            get { return GetValue(nameof(LabelDescriptionWidth), 200); }
            set { SetValue(nameof(LabelDescriptionWidth), value); }
        }

        /// <summary>
        /// Size of the barcode across its bars in dots
        /// </summary>
        public static int LabelBarcodeSize
        {
            get { return GetValue(nameof(LabelBarcodeSize), 60); }
            set { SetValue(nameof(LabelBarcodeSize), value); }
        }

        /// <summary>
        /// Space beside the barcode in dots
        /// </summary>
        public static int LabelBarcodeMargin
        {
            get { return GetValue(nameof(LabelBarcodeMargin), 10); }
            set { SetValue(nameof(LabelBarcodeMargin), value); }
        }

        /// <summary>
        /// Layout of the label
        /// </summary>
        public static LayoutSelectionEnum LabelLayoutSelection
        {
            get { return (LayoutSelectionEnum)GetValue(nameof(LabelLayoutSelection), (int)LayoutSelectionEnum.Layout1); }
            set { SetValue(nameof(LabelLayoutSelection), (int)value); }
        }

        /// <summary>
        /// Time of the product data the PC last uploaded
        /// </summary>
        public static DateTime ProductDataTimestamp
        {
            get { return GetValue(nameof(ProductDataTimestamp), DateTime.MinValue); }
            set { SetValue(nameof(ProductDataTimestamp), value); }
        }

        /// <summary>
        /// Whether the Print button stays disabled
        /// </summary>
        public static bool IsDisablePrintButton
        {
            get { return GetValue(nameof(IsDisablePrintButton), false); }
            set { SetValue(nameof(IsDisablePrintButton), value); }
        }

        /// <summary>
        /// Whether labels show the barcode
        /// </summary>
        public static bool IsPrintBarcode
        {
            get { return GetValue(nameof(IsPrintBarcode), true); }
            set { SetValue(nameof(IsPrintBarcode), value); }
        }

        /// <summary>
        /// Whether labels show the description
        /// </summary>
        public static bool IsPrintDesc
        {
            get { return GetValue(nameof(IsPrintDesc), true); }
            set { SetValue(nameof(IsPrintDesc), value); }
        }

        /// <summary>
        /// Whether labels show the stock code
        /// </summary>
        public static bool IsPrintPlu
        {
            get { return GetValue(nameof(IsPrintPlu), true); }
            set { SetValue(nameof(IsPrintPlu), value); }
        }

        /// <summary>
        /// Whether labels show the condition code
        /// </summary>
        public static bool IsPrintCond
        {
            get { return GetValue(nameof(IsPrintCond), true); }
            set { SetValue(nameof(IsPrintCond), value); }
        }

        /// <summary>
        /// Whether labels show the info flags
        /// </summary>
        public static bool IsPrintFlags
        {
            get { return GetValue(nameof(IsPrintFlags), true); }
            set { SetValue(nameof(IsPrintFlags), value); }
        }

        /// <summary>
        /// Whether labels show the print date
        /// </summary>
        public static bool IsPrintDate
        {
            get { return GetValue(nameof(IsPrintDate), true); }
            set { SetValue(nameof(IsPrintDate), value); }
        }

        /// <summary>
        /// Whether raster images are sent compressed
        /// </summary>
        public static bool UseCompressedBitmap
        {
            get { return GetValue(nameof(UseCompressedBitmap), false); }
            set { SetValue(nameof(UseCompressedBitmap), value); }
        }

        /// <summary>
        /// Whether printer writes are split into packets
        /// </summary>
        public static bool LimitPacketSize
        {
            get { return GetValue(nameof(LimitPacketSize), false); }
            set { SetValue(nameof(LimitPacketSize), value); }
        }

        /// <summary>
        /// Largest printer write when packets are limited
        /// </summary>
        public static int MaxPacketSize
        {
            get { return GetValue(nameof(MaxPacketSize), 512); }
            set { SetValue(nameof(MaxPacketSize), value); }
        }

        /// <summary>
        /// Whether entries bring up the soft keyboard
        /// </summary>
        public static bool IsKeyboard
        {
            get { return GetValue(nameof(IsKeyboard), false); }
            set { SetValue(nameof(IsKeyboard), value); }
        }

        /// <summary>
        /// Address of the update server (UpdateManager); empty for none
        /// </summary>
        public static string UpdateServerUrl
        {
            get { return GetValue(nameof(UpdateServerUrl), string.Empty); }
            set { SetValue(nameof(UpdateServerUrl), value); }
        }

        private static T GetValue<T>(string strKey, T tDefault)
        {
            if (Application.Current.Properties.TryGetValue(strKey, out object objValue) && objValue is T)
                return (T)objValue;

            return tDefault;
        }

        private static void SetValue<T>(string strKey, T tValue)
        {
            Application.Current.Properties[strKey] = tValue;
            Application.Current.SavePropertiesAsync();
        }
    }
}
