// Stand-in for Syncfusion's SfTabView (licensed, not served here): the line under the selected tab.
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    public class SelectionIndicatorSettings
    {
        public Color Color { get; set; } = Color.Default;
        public SelectionIndicatorPosition Position { get; set; }
    }
}
