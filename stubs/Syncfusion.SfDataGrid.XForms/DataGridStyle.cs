// Stand-in for Syncfusion's SfDataGrid (licensed, not served here): the grid's style, with the
// virtuals MyDataGridStyle overrides; SfDataGrid draws its header and lines from them.
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    /// <summary>
    /// Colours and lines of a data grid.
    /// </summary>
    public class DataGridStyle
    {
        public virtual GridLinesVisibility GetGridLinesVisibility()
        {
            return GridLinesVisibility.Both;
        }

        public virtual Color GetHeaderBackgroundColor()
        {
            return Color.White;
        }
    }
}
