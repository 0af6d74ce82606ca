/*
 * Builds the navigation bar's title from two white labels side by side.
 */
using RetailMobility.PlatformSpecific;
using Xamarin.Forms;

namespace RetailMobility.Controls
{
    /// <summary>
    /// Title bar content: the app's name and its version from IVersionService.
    /// </summary>
    public class ToolBarTitle : StackLayout
    {
        public ToolBarTitle()
        {
            Orientation = StackOrientation.Horizontal;
            VerticalOptions = LayoutOptions.Center;

            Children.Add(new Label { Text = "Retail Mobility", FontAttributes = FontAttributes.Bold, TextColor = Color.White, VerticalTextAlignment = TextAlignment.Center });
            // The version is resolved when the control is constructed, so IVersionService must
            // already be registered by then.
            Children.Add(new Label { Text = "v" + DependencyService.Get<IVersionService>().GetVersionName(), TextColor = Color.White, FontSize = 10, VerticalTextAlignment = TextAlignment.Center });
        }
    }
}
