/*
 * Code-behind for a stocktake page that passes its four entry controls to the view model each time
 * the page appears, sends every entry's Completed event to the same DoEntryAccept call, and
 * records which entry last got focus. BindingContext must already be a StocktakePageModel before
 * the page appears.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SQLite;

using RetailMobility.ViewModels;
using Syncfusion.SfDataGrid.XForms;

namespace RetailMobility.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StocktakePage : BasePage
    {
        public StocktakePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A BindingContext of another type throws InvalidCastException here, and a null one yields
        /// null.
        /// </summary>
        public StocktakePageModel ViewModel => (StocktakePageModel)BindingContext;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Assigned on every appearance rather than in the constructor, so a BindingContext set
            // after construction still receives the controls.
            ViewModel.UserEntry = entryUser;
            ViewModel.CodeEntry = entryProductCode;
            ViewModel.LocationEntry = entryLoc;
            ViewModel.QuantityEntry = entryQuantity;
        }

        private void EntryUser_Completed(object sender, EventArgs e)
        {
            ViewModel.DoEntryAccept("");
        }

        private void EntryLoc_Completed(object sender, EventArgs e)
        {
            ViewModel.DoEntryAccept("");
        }

        private void EntryProductCode_Completed(object sender, EventArgs e)
        {
            ViewModel.DoEntryAccept("");
        }

        private void EntryQuantity_Completed(object sender, EventArgs e)
        {
            ViewModel.DoEntryAccept("");
        }

        private void Entry_Focused(object sender, FocusEventArgs e)
        {
            // The cast assumes only BoxedEntry controls use this handler.
            ViewModel.CurrentEntry = (Custom_Controls.BoxedEntry)sender;
        }
    }
}
