/*
 * Customizes a Syncfusion data grid style so that grids using it show horizontal row separators
 * and a light gray header.
 */
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;

namespace RetailMobility.Custom_Classes
{
    public class MyDataGridStyle : DataGridStyle
    {
        public MyDataGridStyle() : base()
        {

        }

        public override GridLinesVisibility GetGridLinesVisibility()
        {
            return GridLinesVisibility.Horizontal;
        }
        public override Color GetHeaderBackgroundColor()
        {
            return Color.LightGray;
        }
    }
}
