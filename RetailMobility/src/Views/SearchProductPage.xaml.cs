/*
 * Code-behind that forwards product-grid taps and search-box completion to the page's view model,
 * read by casting BindingContext.
 */
using System;
using RetailMobility.ViewModels;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RetailMobility.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SearchProductPage : BasePage
    {
        public SearchProductPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// BindingContext must already be a SearchProductPageModel when a handler runs.
        /// </summary>
        public SearchProductPageModel ViewModel => (SearchProductPageModel)BindingContext;
        void DgProductList_GridTapped(object sender, GridTappedEventArgs e)
        {
            // Taps whose row data is not a DBProduct, including null, are ignored.
            if (e.RowData is Databases.Models.DBProduct)
            {
                ViewModel.SelectProduct((Databases.Models.DBProduct)e.RowData);
            }
        }

        void BeSearch_Completed(object sender, EventArgs e)
        {
            // Casting assumes this handler is attached only to a BoxedEntry.
            ViewModel.SearchProducts(((Custom_Controls.BoxedEntry)sender).Text);
        }
    }
}
