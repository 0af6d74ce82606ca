/*
 * A BasePage whose controls come from its compiled XAML, built by InitializeComponent.
 */
using Xamarin.Forms.Xaml;

namespace RetailMobility.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BluetoothSyncPage : BasePage
    {
        public BluetoothSyncPage()
        {
            InitializeComponent();
        }
    }
}
