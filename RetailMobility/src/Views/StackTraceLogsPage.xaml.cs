/*
 * Code-behind for a page listing stored stack-trace logs in a data grid; tapping a row passes that
 * log's description to the view model's ShowLog.
 */
using RetailMobility.Databases.Models;
using RetailMobility.ViewModels;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RetailMobility.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StackTraceLogsPage : BasePage
    {
        public StackTraceLogsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Hides the base ViewModel with a typed view of BindingContext; the cast throws if another
        /// model type is bound.
        /// </summary>
        public new StackTraceLogsPageModel ViewModel
        {
            get
            {
                return (StackTraceLogsPageModel)BindingContext;
            }
        }

        private void DgStackTraceList_GridTapped(object sender, GridTappedEventArgs e)
        {
            // Taps carrying no row data are ignored.
            if (e.RowData != null)
            {
                var log = e.RowData as DBStackTraceLog;
                ViewModel.ShowLog(log.Description);
            }
        }
    }
}
