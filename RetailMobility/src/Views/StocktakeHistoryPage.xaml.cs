/*
 * Code-behind for a stocktake history grid: tapping a row loads that row into the view model for
 * editing and opens its popup, Cancel closes the popup, and Update hands the edit to the view
 * model.
 */
using RetailMobility.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RetailMobility.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StocktakeHistoryPage : BasePage
    {
        public StocktakeHistoryPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The cast throws unless BindingContext is a StocktakeHistoryPageModel.
        /// </summary>
        public StocktakeHistoryPageModel ViewModel => (StocktakeHistoryPageModel)this.BindingContext;

        private void DgStocktakeHistory_GridTapped(object sender, Syncfusion.SfDataGrid.XForms.GridTappedEventArgs e)
        {
            // Subtracting one skips the grid's header row at index 0, so the first data row
            // becomes index 0.
            ViewModel.PopulateEdit(e.RowColumnIndex.RowIndex - 1);
            this.ViewModel.IsPopup = true;
        }

        private void BtnCancel_Clicked(object sender, EventArgs e)
        {
            ViewModel.IsPopup = false;
        }

        private void BtnUpdate_Clicked(object sender, EventArgs e)
        {
            ViewModel.Accept();
        }
    }
}
