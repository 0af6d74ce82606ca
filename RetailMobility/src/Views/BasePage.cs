using RetailMobility.ViewModels;
using Xamarin.Forms;

namespace RetailMobility.Views
{
    /// <summary>
    /// Base of every page: shows its page model's busy state (an indicator and LoadingText over
    /// the content while IsBusy) and disables the content while IsPageEnabled is false.
    /// </summary>
    public class BasePage : ContentPage
    {
        public BasePageModel ViewModel => (BasePageModel)BindingContext;

        public BasePage()
        {
            ControlTemplate = new ControlTemplate(() =>
            {
                var cpContent = new ContentPresenter();
                cpContent.SetBinding(IsEnabledProperty, nameof(BasePageModel.IsPageEnabled));

                var lblLoading = new Label { HorizontalTextAlignment = TextAlignment.Center };
                lblLoading.SetBinding(Label.TextProperty, nameof(BasePageModel.LoadingText));

                var slBusy = new StackLayout
                {
                    BackgroundColor = Color.FromRgba(255, 255, 255, 0.8),
                    VerticalOptions = LayoutOptions.Center,
                    Children = { new ActivityIndicator { IsRunning = true }, lblLoading }
                };
                slBusy.SetBinding(IsVisibleProperty, nameof(BasePageModel.IsBusy));

                var gLayout = new Grid { Children = { cpContent, slBusy } };
                gLayout.SetBinding(BindingContextProperty, new Binding(nameof(BindingContext), source: RelativeBindingSource.TemplatedParent));
                return gLayout;
            });
        }
    }
}
