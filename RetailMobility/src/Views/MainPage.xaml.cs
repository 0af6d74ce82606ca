/*
 * Builds the XAML-defined main page, puts a ToolBarTitle in the navigation bar, and exposes the
 * binding context as a MainPageModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using RetailMobility.Controls;
using RetailMobility.ViewModels;

namespace RetailMobility.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : BasePage
    {
        public MainPage()
        {
            this.InitializeComponent();
            NavigationPage.SetTitleView(this, new ToolBarTitle());
        }

        /// <summary>
        /// Yields null when no BindingContext is set, and throws InvalidCastException when it holds
        /// another type.
        /// </summary>
        public MainPageModel ViewModel => (MainPageModel)BindingContext;
    }
}
