/*
 * Code-behind for a label printing page that does no work of its own. Each time the page appears,
 * it gives its named XAML controls (the barcode entry, the label pairs, the print button and the
 * barcode image) to the view model. The view model can then read and change those controls
 * directly. The search and print buttons and the barcode entry's Completed event call the view
 * model's Search, Print and AcceptEntry methods.
 */
using System;
using RetailMobility.Custom_Controls;
using RetailMobility.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RetailMobility.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LabelPrintingPage : BasePage
    {
        public LabelPrintingPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // These references are assigned again on every appearance, so the view model always
            // points at this page's current controls.
            ViewModel.beBarcode = beBarcodeEntry;

            ViewModel.lblBarcodeLabel = lblBarcodeLabel;
            ViewModel.lblBarcode = lblBarcode;
            ViewModel.lblProductCodeLabel = lblProductCodeLabel;
            ViewModel.lblProductCode = lblProductCode;
            ViewModel.lblDescriptionLabel = lblDescriptionLabel;
            ViewModel.lblDescription = lblDescription;
            ViewModel.lblConditionLabel = lblConditionLabel;
            ViewModel.lblCondition = lblCondition;
            ViewModel.lblStandardPriceLabel = lblStandardPriceLabel;
            ViewModel.lblStandardPrice = lblStandardPrice;
            ViewModel.lblCurrentPriceLabel = lblCurrentPriceLabel;
            ViewModel.lblCurrentPrice = lblCurrentPrice;
            ViewModel.lblPriceFlagLabel = lblPriceFlagLabel;
            ViewModel.lblPriceFlag = lblPriceFlag;
            ViewModel.lblPromoEndLabel = lblPromoEndLabel;
            ViewModel.lblPromoEnd = lblPromoEnd;
            ViewModel.lblFlagsLabel = lblFlagsLabel;
            ViewModel.lblFlags = lblFlags;

            ViewModel.butPrint = butPrint;

            ViewModel.imgBarcode = imgBarcode;
        }

        /// <summary>
        /// The cast runs on every access. BindingContext must already be a LabelPrintingPageModel,
        /// or OnAppearing and the handlers throw.
        /// </summary>
        public LabelPrintingPageModel ViewModel => (LabelPrintingPageModel) BindingContext;

        private void ButSearch_Clicked(object sender, EventArgs e)
        {
            ViewModel.Search();
        }

        private void ButPrint_Clicked(object sender, EventArgs e)
        {
            ViewModel.Print();
        }

        private void BeBarcodeEntry_Completed(object sender, EventArgs e)
        {
            ViewModel.AcceptEntry();
        }
    }
}
