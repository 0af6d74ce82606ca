// Stand-in for Syncfusion's SfDataGrid (licensed, not served here): a text column, showing the
// item property named by MappingName under HeaderText.
namespace Syncfusion.SfDataGrid.XForms
{
    /// <summary>
    /// One text column of the grid.
    /// </summary>
    public class GridTextColumn
    {
        public string HeaderText { get; set; }
        public string MappingName { get; set; }
    }
}
