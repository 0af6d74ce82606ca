// Stand-in for Syncfusion's SfTabView (licensed, not served here): the option values MainPage's
// XAML names.
namespace Syncfusion.XForms.TabView
{
    public enum TabDisplayMode
    {
        Text,
        ImageWithText
    }

    public enum OverflowMode
    {
        Scroll
    }

    public enum TabHeaderPosition
    {
        Top,
        Bottom
    }

    public enum SelectionIndicatorPosition
    {
        Top,
        Bottom
    }
}
