/*
 * Looks up a scanned or typed code in product and barcode lists loaded from the local database,
 * shows the matching product's fields on the page, and keeps one label layout object filled from
 * that product and the app settings. The layout is drawn twice: onto a transparent bitmap for the
 * on-screen preview, and onto an opaque white bitmap sent to a label printer chosen by the
 * configured printer language. Scans arrive through a Honeywell reader opened when the page
 * appears and disposed when it disappears. The reader is paused while a scan is handled and while
 * a sync runs. A product picked on the search page comes back through ReverseInit and takes the
 * same display path, but with no scanned code.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RetailMobility.Custom_Controls;
using RetailMobility.Databases.Models;
using RetailMobility.Helpers;
using RetailMobility.Helpers.Printing;
using RetailMobility.Interfaces;
using SkiaSharp;
using Xamarin.Forms;
using Valtatia.RetailMobility.LabelLayout;
using Honeywell.AIDC.CrossPlatform;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using System.Threading.Tasks;

namespace RetailMobility.ViewModels
{
    public class LabelPrintingPageModel : BasePageModel
    {
        private string m_strBarcode = string.Empty;
        /// <summary>
        /// Loaded by PopulateData and searched by exact ProductCode, either with the entered value
        /// or with the product code that a barcode row points to.
        /// </summary>
        private List<DBProduct> m_lstProductList = new List<DBProduct>();
        /// <summary>
        /// Rows linking a barcode to a ProductCode. ProcessEntry checks these first, so a value
        /// that is both a barcode and a product code resolves through the barcode.
        /// </summary>
        private List<DBBarcode> m_lstBarcodeList = new List<DBBarcode>();
        /// <summary>
        /// A fixed culture for currency, so prices read the same whatever the device culture; for
        /// example, 4.5 formatted with "C2" gives "$4.50".
        /// </summary>
        private readonly CultureInfo m_ciCulture = CultureInfo.CreateSpecificCulture("en-US");
        /// <summary>
        /// Created in ViewIsAppearing and set to null in ViewIsDisappearing; the scan handler and
        /// the sync hooks use it in between.
        /// </summary>
        private HoneywellScanner m_scanner;
        private DBProduct m_objProduct;
        /// <summary>
        /// The layout for the product on screen. It is created for the first product and reused for
        /// later ones, with its fields overwritten. It is disposed and nulled when a lookup finds
        /// no product. UpdateLabelImage and both bitmap methods work from it.
        /// </summary>
        private Valtatia.RetailMobility.LabelLayout.Label m_lLabel;

        /// <summary>
        /// The methods here read and change these controls directly, so the controls must be
        /// assigned before any scan, entry, search result or sync is handled.
        /// </summary>
        public BoxedEntry beBarcode;
        public Xamarin.Forms.Label lblBarcodeLabel;
        public Xamarin.Forms.Label lblBarcode;
        public Xamarin.Forms.Label lblProductCodeLabel;
        public Xamarin.Forms.Label lblProductCode;
        public Xamarin.Forms.Label lblDescriptionLabel;
        public Xamarin.Forms.Label lblDescription;
        public Xamarin.Forms.Label lblConditionLabel;
        public Xamarin.Forms.Label lblCondition;
        public Xamarin.Forms.Label lblStandardPriceLabel;
        public Xamarin.Forms.Label lblStandardPrice;
        public Xamarin.Forms.Label lblCurrentPriceLabel;
        public Xamarin.Forms.Label lblCurrentPrice;
        public Xamarin.Forms.Label lblPriceFlagLabel;
        public Xamarin.Forms.Label lblPriceFlag;
        public Xamarin.Forms.Label lblPromoEndLabel;
        public Xamarin.Forms.Label lblPromoEnd;
        public Xamarin.Forms.Label lblFlagsLabel;
        public Xamarin.Forms.Label lblFlags;
        public AutoHeightImage imgBarcode;
        public SKCanvasView skcCanvas;
        public Button butPrint;

        public string Barcode
        {
            get { return m_strBarcode; }
            set
            {
                m_strBarcode = value;
                RaisePropertyChanged("Barcode");
            }
        }

        public DBProduct Product
        {
            get { return m_objProduct; }
            set
            {
                m_objProduct = value;
                RaisePropertyChanged("Product");
            }
        }

        public List<DBProduct> ProductList
        {
            get { return m_lstProductList; }
            set
            {
                m_lstProductList = value;
                RaisePropertyChanged("ProductList");
            }
        }

        /// <summary>
        /// Scanner path: clears the Barcode property, then runs the same lookup as typed entry.
        /// ProcessEntry catches its own errors, so this catch only sees failures outside it.
        /// </summary>
        private async Task ProcessBarcode(string strData)
        {
            try
            {
                Barcode = string.Empty;
                ProcessEntry(strData);
            }
            catch (Exception ex)
            {
                App.Database.InsertStackTraceLog(new DBStackTraceLog { Description = ex.StackTrace });
                await CoreMethods.DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Resolves a code in two steps. An exact, case-sensitive match in the barcode list gives a
        /// product code, which is then matched in the product list; with no barcode match, the
        /// value itself is tried as a product code. Duplicates resolve to the first row in list
        /// order. For example, "123" with no barcode row but a product whose ProductCode is "123"
        /// shows that product, with "123" as the barcode. A null Barcode or ProductCode in either
        /// list throws and ends in the catch.
        /// </summary>
        private void ProcessEntry(string strValue)
        {
            try
            {
                DBBarcode bBarcode = (from i in m_lstBarcodeList where i.Barcode.Equals(strValue) select i).FirstOrDefault();

                DBProduct pProduct;
                if (bBarcode != null)
                {
                    // A barcode row can point at a product code that is missing from the product
                    // list; that case reaches the "PLU not found" branch below with pProduct null.
                    pProduct = (from i in m_lstProductList where i.ProductCode.Equals(bBarcode.ProductCode) select i).FirstOrDefault();
                }
                else
                {
                    pProduct = (from i in m_lstProductList where i.ProductCode.Equals(strValue) select i).FirstOrDefault();
                    // Unknown code: the entered value is still shown, but no label is built, so
                    // there is nothing to print.
                    if (pProduct == null)
                    {
                        //set product display
                        SetProductDisplay(strValue, null, null);
                        butPrint.IsEnabled = false;
                        AudioNotifications.EmitFailure();
                        // The alerts in this method are not awaited, so the method returns while
                        // the alert is still open.
                        CoreMethods.DisplayAlert("Not Found", "Item not found. Please enter PLU or barcode, or check in pronto.", "Ok");
                       
                        return;
                    }
                }
                // Passing both the entered value and the barcode row lets the page show the
                // scanned code and the product code it led to.
                SetProductDisplay(strValue, bBarcode, pProduct);

                // The print button is enabled only when a product was found and printing isn't
                // turned off in settings. Every failed lookup disables it, so there is nothing to
                // print from until a product is shown again.
                if (pProduct != null)
                {
                     //check if print button is disabled, if disabled then dont enable (fix for disable print setting in settings)
                    if (!AppSettings.IsDisablePrintButton)
                    {
                        butPrint.IsEnabled = true;
                    }
                    else
                    {
                        butPrint.IsEnabled = false;
                    }
                    AudioNotifications.EmitSuccess();
                }
                else
                {
                    butPrint.IsEnabled = false;
                    AudioNotifications.EmitFailure();
                    CoreMethods.DisplayAlert("Not Found", "PLU not found. Please check item in Pronto", "Ok");
                }
            }
            catch (Exception ex)
            {
                App.Database.InsertStackTraceLog(new DBStackTraceLog { Description = ex.StackTrace });
                CoreMethods.DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Shows the fields for a code, an optional barcode row and an optional product, and keeps
        /// m_lLabel in step with them. The barcode field shows the value set last: the entered
        /// code, then the row's own Barcode if a row is given. With no product, every product field
        /// is hidden and emptied and the layout is disposed, so the preview clears. With a product,
        /// the layout is filled and redrawn. strCode may be null or empty, as from ReverseInit; the
        /// barcode field then stays hidden unless a row is passed.
        /// </summary>
        private void SetProductDisplay(string strCode, DBBarcode bBarcode, DBProduct pProduct)
        {

            try
            {
                lblBarcodeLabel.IsVisible = false;
                lblBarcode.IsVisible = false;
                lblProductCodeLabel.IsVisible = false;
                lblProductCode.IsVisible = false;

                if (!string.IsNullOrEmpty(strCode))
                {
                    lblBarcode.Text = strCode;
                    lblBarcodeLabel.IsVisible = true;
                    lblBarcode.IsVisible = true;
                }

                //reset plu
                lblProductCodeLabel.IsVisible = false;
                lblProductCode.IsVisible = false;
                lblProductCode.Text = string.Empty;

                if (bBarcode != null)
                {
                    lblBarcode.Text = bBarcode.Barcode;
                    lblBarcodeLabel.IsVisible = true;
                    lblBarcode.IsVisible = true;

                    lblProductCode.Text = bBarcode.ProductCode;
                    lblProductCodeLabel.IsVisible = true;
                    lblProductCode.IsVisible = true;
                }

                if (pProduct != null)
                {
                    // The product's own code overwrites the one from the barcode row; the two are
                    // equal when the product was found through that row.
                    lblProductCode.Text = pProduct.ProductCode;
                    lblProductCodeLabel.IsVisible = true;
                    lblProductCode.IsVisible = true;
                }

                if (pProduct == null)
                {
                    lblDescriptionLabel.IsVisible = false;
                    lblDescription.IsVisible = false;
                    lblStandardPriceLabel.IsVisible = false;
                    lblStandardPrice.IsVisible = false;
                    lblCurrentPriceLabel.IsVisible = false;
                    lblCurrentPrice.IsVisible = false;
                    lblPromoEndLabel.IsVisible = false;
                    lblPromoEnd.IsVisible = false;
                    lblConditionLabel.IsVisible = false;
                    lblCondition.IsVisible = false;
                    lblPriceFlagLabel.IsVisible = false;
                    lblPriceFlag.IsVisible = false;
                    lblFlagsLabel.IsVisible = false;
                    lblFlags.IsVisible = false;

                    lblDescription.Text = string.Empty;
                    lblStandardPrice.Text = string.Empty;
                    lblCurrentPrice.Text = string.Empty;
                    lblPromoEnd.Text = string.Empty;
                    lblCondition.Text = string.Empty;
                    lblPriceFlag.Text = string.Empty;
                    lblFlags.Text = string.Empty;

                    // Disposing here means the next product found creates a new layout.
                    if (m_lLabel != null)
                    {
                        m_lLabel.Dispose();
                        m_lLabel = null;
                    }

                    UpdateLabelImage();
                }
                else
                {
                    lblDescription.Text = pProduct.Description;
                    // The standard price is always shown; the current price and the promo end are
                    // shown only when they have values.
                    lblStandardPrice.Text = pProduct.StandardPrice.ToString("C2", m_ciCulture);

                    if (pProduct.CurrentPrice.HasValue)
                    {
                        lblCurrentPrice.Text = pProduct.CurrentPrice.Value.ToString("C2", m_ciCulture);
                        lblCurrentPrice.IsVisible = true;
                        lblCurrentPriceLabel.IsVisible = true;
                    }
                    else
                    {
                        lblCurrentPrice.Text = string.Empty;
                        lblCurrentPrice.IsVisible = false;
                        lblCurrentPriceLabel.IsVisible = false;
                    }

                    if (pProduct.PromoEndDate.HasValue)
                    {
                        // No culture is passed, so each slash becomes the device culture's date
                        // separator; day and month are always two digits.
                        lblPromoEnd.Text = pProduct.PromoEndDate.Value.ToString("dd/MM/yyyy");
                        lblPromoEnd.IsVisible = true;
                        lblPromoEndLabel.IsVisible = true;
                    }
                    else
                    {
                        lblPromoEnd.Text = string.Empty;
                        lblPromoEnd.IsVisible = false;
                        lblPromoEndLabel.IsVisible = false;
                    }

                    // Condition, price flag and flags are shown even when their values are empty
                    // or null.
                    lblCondition.Text = pProduct.Condition;
                    lblPriceFlag.Text = pProduct.PriceFlag;
                    lblFlags.Text = pProduct.InfoFlags;

                    if (m_lLabel == null)
                    {
                        m_lLabel = new Valtatia.RetailMobility.LabelLayout.Label();
                    }
                    m_lLabel.StockCode = pProduct.ProductCode;
                    m_lLabel.Description = pProduct.Description;
                    m_lLabel.ConditionCode = pProduct.Condition;
                    // The layout takes the standard price, not the current price shown above, and
                    // it is not given the price flag.
                    m_lLabel.Price = pProduct.StandardPrice;
                    m_lLabel.InfoFlags = pProduct.InfoFlags;

                    // These are the same settings that UpdateLabelSettings copies; a change to
                    // this list must be made in both places.
                    m_lLabel.LabelWidthDots = AppSettings.LabelWidthDots;
                    m_lLabel.LabelHeightDots = AppSettings.LabelHeightDots;
                    m_lLabel.LabelCodeFontSize = AppSettings.LabelCodeFontSize;
                    m_lLabel.LabelDescriptionFontSize = AppSettings.LabelDescriptionFontSize;
                    m_lLabel.LabelPriceFontSize = AppSettings.LabelPriceFontSize;
                    m_lLabel.LabelBarcodeSize = AppSettings.LabelBarcodeSize;
                    m_lLabel.LabelBarcodeMargin = AppSettings.LabelBarcodeMargin;
                    m_lLabel.LabelDescriptionWidth = AppSettings.LabelDescriptionWidth;
                    m_lLabel.IsPrintDesc = AppSettings.IsPrintDesc;
                    m_lLabel.IsPrintPlu = AppSettings.IsPrintPlu;
                    m_lLabel.IsPrintCond = AppSettings.IsPrintCond;
                    m_lLabel.IsPrintFlags = AppSettings.IsPrintFlags;
                    m_lLabel.IsPrintDate = AppSettings.IsPrintDate;
                    m_lLabel.IsPrintBarcode = AppSettings.IsPrintBarcode;
                    m_lLabel.LayoutSelection = AppSettings.LabelLayoutSelection;

                    // White with zero alpha, so the layout's background is transparent; the print
                    // copy lays it on opaque white.
                    m_lLabel.BackColor = new SKColor(255, 255, 255, 0);

                    lblDescriptionLabel.IsVisible = true;
                    lblDescription.IsVisible = true;
                    lblStandardPriceLabel.IsVisible = true;
                    lblStandardPrice.IsVisible = true;
                    lblConditionLabel.IsVisible = true;
                    lblCondition.IsVisible = true;
                    lblPriceFlagLabel.IsVisible = true;
                    lblPriceFlag.IsVisible = true;
                    lblFlagsLabel.IsVisible = true;
                    lblFlags.IsVisible = true;

                    UpdateLabelImage();
                }
            }
            catch (Exception ex)
            {
                App.Database.InsertStackTraceLog(new DBStackTraceLog { Description = ex.StackTrace });
                CoreMethods.DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Redraws the preview from the layout, or clears it when there is no layout. If the
        /// display copy fails it returns null, so the preview is also cleared in that case.
        /// </summary>
        private void UpdateLabelImage()
        {
            try
            {
                if (m_lLabel != null)
                {
                    imgBarcode.Bitmap = CreateLabelBitmapForDisplay();
                }
                else
                {
                    imgBarcode.Bitmap = null;
                }
            }
            catch (Exception ex)
            {
                App.Database.InsertStackTraceLog(new DBStackTraceLog { Description = ex.StackTrace });
                CoreMethods.DisplayAlert("Error", ex.Message, "Ok");
            }
        }

        /// <summary>
        /// Copies every layout setting from AppSettings into the existing layout and keeps its
        /// product fields, then redraws. It runs after a sync, so changed settings show without a
        /// new scan. With no layout it only clears the preview.
        /// </summary>
        private void UpdateLabelSettings()
        {
            if (m_lLabel != null)
            {
                m_lLabel.LabelWidthDots = AppSettings.LabelWidthDots;
                m_lLabel.LabelHeightDots = AppSettings.LabelHeightDots;
                m_lLabel.LabelCodeFontSize = AppSettings.LabelCodeFontSize;
                m_lLabel.LabelDescriptionFontSize = AppSettings.LabelDescriptionFontSize;
                m_lLabel.LabelPriceFontSize = AppSettings.LabelPriceFontSize;
                m_lLabel.LabelBarcodeSize = AppSettings.LabelBarcodeSize;
                m_lLabel.LabelBarcodeMargin = AppSettings.LabelBarcodeMargin;
                m_lLabel.LabelDescriptionWidth = AppSettings.LabelDescriptionWidth;
                m_lLabel.IsPrintDesc = AppSettings.IsPrintDesc;
                m_lLabel.IsPrintPlu = AppSettings.IsPrintPlu;
                m_lLabel.IsPrintCond = AppSettings.IsPrintCond;
                m_lLabel.IsPrintFlags = AppSettings.IsPrintFlags;
                m_lLabel.IsPrintDate = AppSettings.IsPrintDate;
                m_lLabel.IsPrintBarcode = AppSettings.IsPrintBarcode;
                m_lLabel.LayoutSelection = AppSettings.LabelLayoutSelection;

                m_lLabel.BackColor = new SKColor(255, 255, 255, 0);
            }
            UpdateLabelImage();
        }

        /// <summary>
        /// Copies the layout bitmap at the same size onto a new bitmap cleared to transparent. The
        /// source and destination rectangles match, so nothing is scaled. Errors are logged and
        /// alerted, and the result is then null.
        /// </summary>
        private SKBitmap CreateLabelBitmapForDisplay()
        {
            try
            {
                SKBitmap bCode = m_lLabel.GetLabelBitmap();

                SKBitmap dSend = new SKBitmap(bCode.Width, bCode.Height);

                using (SKCanvas cCanvas = new SKCanvas(dSend))
                {
                    cCanvas.Clear(new SKColor(255, 255, 255, 0));

                    using (SKImage image = SKImage.FromBitmap(bCode))
                    {
                        cCanvas.DrawImage(image, new SKRect(0, 0, bCode.Width, bCode.Height),
                            new SKRect(0, 0, bCode.Width, bCode.Height), null);
                    }
                }

                return dSend;
            }
            catch (Exception ex)
            {
                App.Database.InsertStackTraceLog(new DBStackTraceLog { Description = ex.StackTrace });
                CoreMethods.DisplayAlert("Error", ex.Message, "Ok");
            }
            return null;
        }


        /// <summary>
        /// Makes the same copy as the display version but clears to opaque white, since the
        /// three-value SKColor has full alpha, so transparent parts of the layout print as white.
        /// It has no catch, so its errors reach Print's handler, and a null layout throws there
        /// too.
        /// </summary>
        private SKBitmap CreateLabelBitmapForPrinting()
        {
            SKBitmap bCode = m_lLabel.GetLabelBitmap();

            SKBitmap dSend = new SKBitmap(bCode.Width, bCode.Height);

            using (SKCanvas cCanvas = new SKCanvas(dSend))
            {
                cCanvas.Clear(new SKColor(255, 255, 255));

                using (SKImage image = SKImage.FromBitmap(bCode))
                {
                    cCanvas.DrawImage(image, new SKRect(0, 0, bCode.Width, bCode.Height),
                        new SKRect(0, 0, bCode.Width, bCode.Height), null);
                }
            }

            return dSend;
        }

        /// <summary>
        /// Init returns at its first await, before the lists are loaded.
        /// </summary>
        public override async void Init(object initData)
        {
            await PopulateData();
        }

        /// <summary>
        /// Receives the value passed back by the search page. Only a DBProduct is handled; any
        /// other value is ignored.
        /// </summary>
        public override async void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
            try
            {
                // delay added to sort issue of selected product being copied to field to quickly, this small amount allows time for instance to be released
                // therby enabling the product to still be diplayed on the form once the search form has been closed. small issue that had to be resolved.
                await Task.Delay(100);
                
                if (returnedData != null)
                {
                    DBProduct pProduct = returnedData as DBProduct;
                    if (pProduct != null)
                    {
                        Product = pProduct;
                        // No code or barcode row is passed, so the barcode field is hidden and
                        // only the product's fields show. Errors in this method are alerted but
                        // not logged.
                        SetProductDisplay(null, null, Product);
                        //check if print button is disabled, if disabled then dont enable (fix for disable print setting in settings)
                        if (!AppSettings.IsDisablePrintButton)
                        {
                            butPrint.IsEnabled = true;
                        }
                        else
                        {
                            butPrint.IsEnabled = false;
                        }
                        AudioNotifications.EmitSuccess();
                    }
                }
            }
            catch (Exception ex)
            {
                await CoreMethods.DisplayAlert("Error", ex.Message, "OK");
            }
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // A new reader is created each time the page appears and is paired with the dispose in
            // ViewIsDisappearing, which detaches this handler first.
            m_scanner = new HoneywellScanner();
            m_scanner.OpenBarcodeReader("default");
            m_scanner.OnBarcodeScanned += Scanner_OnBarcodeScanned;
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            m_scanner.OnBarcodeScanned -= Scanner_OnBarcodeScanned;
            m_scanner.Dispose();
            m_scanner = null;
            base.ViewIsDisappearing(sender, e);
        }

        /// <summary>
        /// Pauses scanning while a sync runs; OnSyncCompleted turns it back on.
        /// </summary>
        protected override void OnSyncStarting()
        {
            m_scanner.DisableBarcodeReader();
        }

        /// <summary>
        /// After a sync, reloads the lists only when asked, turns the reader back on and applies
        /// the current settings to the layout. The fields of the product already shown are not
        /// reloaded; they refresh on the next lookup.
        /// </summary>
        protected override async void OnSyncCompleted(bool blnReloadRequired)
        {
            if (blnReloadRequired)
            {
                await PopulateData();
            }
            m_scanner.EnableBarcodeReader();
            UpdateLabelSettings();
        }

        /// <summary>
        /// Replaces both lookup lists. Products load before barcodes, so if the second call fails,
        /// the new product list is paired with the earlier barcode list. The error is alerted and
        /// the loading screen always ends.
        /// </summary>
        private async Task PopulateData()
        {
            ScreenLoading("Please wait, loading product list...", false);
            try
            {
                m_lstProductList = await App.Database.GetProducts();
                m_lstBarcodeList = await App.Database.GetBarcodes();
            }
            catch (Exception ex)
            {
                await CoreMethods.DisplayAlert("Error", ex.Message, "OK");
            }
            finally
            {
                ScreenFinished();
            }
        }

        /// <summary>
        /// The reader stays off while a scan is looked up and alerted, so a second scan cannot
        /// start a lookup until ProcessBarcode returns.
        /// </summary>
        private async void Scanner_OnBarcodeScanned(BarcodeDataArgs e)
        {
            m_scanner.DisableBarcodeReader();
            await ProcessBarcode(e.Data);
            m_scanner.EnableBarcodeReader();
        }

        /// <summary>
        /// Typed-entry path; the box is cleared after the lookup whatever its result.
        /// </summary>
        public void AcceptEntry()
        {
            ProcessEntry(beBarcode.Text);
            beBarcode.Text = string.Empty;
        }

        /// <summary>
        /// Opens the product search page; the product chosen there comes back through ReverseInit.
        /// </summary>
        public async void Search()
        {
            ScreenLoading("Please Wait...", true);
            try
            {
                await CoreMethods.PushPageModel<SearchProductPageModel>(true);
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
        /// Prints the current layout as one bitmap at the origin. It needs a product to be shown
        /// first, because the bitmap comes from the cached layout. Open, begin, draw, end and close
        /// run in that order; any failure shows a single alert, and the printer is closed.
        /// </summary>
        public async void Print()
        {
            LabelPrinterBase lpPrinter = null;
            try
            {
                ScreenLoading("Printing...", true);

                // An unknown printer language throws before anything opens, which leaves lpPrinter
                // null, so the finally block skips closing.
                lpPrinter = GetLabelPrinterInstance();
                await lpPrinter.OpenAsync();
                await lpPrinter.BeginLabelAsync();
                // The using disposes the print bitmap once it is drawn; it is placed at the
                // label's top-left corner, 0 and 0.
                using (SKBitmap bLabel = CreateLabelBitmapForPrinting())
                    await lpPrinter.DrawBitmapAsync(bLabel, 0, 0);
                await lpPrinter.EndLabelAsync();
                await lpPrinter.CloseAsync();
            }
            catch (Exception ex)
            {
                await CoreMethods.DisplayAlert("Failed to print shelf ticket.", ex.Message, "Ok");
            }
            finally
            {
                // After a failure the connection is still open; closing an unopened or closed
                // printer does nothing.
                if (lpPrinter != null)
                    try { await lpPrinter.CloseAsync(); }
                    catch { }
                ScreenFinished();
            }
        }

        /// <summary>
        /// Maps the configured printer language to a printer class, with a new instance on each
        /// call. Any other value throws, and Print reports that as a failed print.
        /// </summary>
        private LabelPrinterBase GetLabelPrinterInstance()
        {
            switch (AppSettings.PrinterLanguage)
            {
                case PrinterLanguageEnum.ZPL:
                    return new LabelPrinterZpl();
                case PrinterLanguageEnum.EscP:
                    return new LabelPrinterEscP();
                case PrinterLanguageEnum.Raster:
                    return new LabelPrinterRaster();
                default:
                    throw new ApplicationException("Invalid printer language specified");
            }
        }
    }
}
