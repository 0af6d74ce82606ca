// Stand-in for Syncfusion's SfDataGrid (licensed, not served here): the option values the
// project's XAML and MyDataGridStyle name.
namespace Syncfusion.SfDataGrid.XForms
{
    public enum GridLinesVisibility
    {
        Both,
        Horizontal,
        Vertical,
        None
    }

    public enum ColumnSizer
    {
        None,
        Star
    }

    public enum NavigationMode
    {
        Row,
        Cell
    }

    public enum ScrollingMode
    {
        PixelLine,
        Line
    }

    public enum SelectionMode
    {
        None,
        Single
    }
}
