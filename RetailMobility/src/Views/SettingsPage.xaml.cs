/*
 * Compiled-XAML settings page whose binding context is exposed as a typed view model.
 */
using RetailMobility.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RetailMobility.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : BasePage
    {
        public SettingsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Casts on every read; a BindingContext of another type throws InvalidCastException.
        /// </summary>
        public SettingsPageModel ViewModel => (SettingsPageModel)BindingContext;
    }
}
