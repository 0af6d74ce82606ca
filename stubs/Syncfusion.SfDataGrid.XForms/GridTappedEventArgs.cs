// Stand-in for Syncfusion's SfDataGrid (licensed, not served here): a tap on a row, with its item.
using System;

namespace Syncfusion.SfDataGrid.XForms
{
    public class GridTappedEventArgs : EventArgs
    {
        public RowColumnIndex RowColumnIndex { get; }
        public object RowData { get; }

        public GridTappedEventArgs(RowColumnIndex rciIndex, object objRowData)
        {
            RowColumnIndex = rciIndex;
            RowData = objRowData;
        }
    }
}
