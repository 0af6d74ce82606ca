// Stand-in for Syncfusion's SfDataGrid (licensed, not served here): where a tap landed; the
// header is row 0.
namespace Syncfusion.SfDataGrid.XForms
{
    public struct RowColumnIndex
    {
        public int RowIndex { get; }
        public int ColumnIndex { get; }

        public RowColumnIndex(int intRowIndex, int intColumnIndex)
        {
            RowIndex = intRowIndex;
            ColumnIndex = intColumnIndex;
        }
    }
}
