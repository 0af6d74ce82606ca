// Stand-in for Syncfusion's SfTabView (licensed, not served here): one tab, its header (icon font
// glyph and title) and the content it shows while selected.
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    public class SfTabItem
    {
        public string Title { get; set; }
        public string IconFont { get; set; }
        public string FontIconFontFamily { get; set; }
        public Color FontIconFontColor { get; set; } = Color.Default;
        public Color TitleFontColor { get; set; } = Color.Default;
        public Color SelectionColor { get; set; } = Color.Default;
        public double TitleFontSize { get; set; } = 14;
        public View Content { get; set; }
    }
}
