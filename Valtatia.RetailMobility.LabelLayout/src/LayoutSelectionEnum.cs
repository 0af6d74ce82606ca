/*
 * Names the two label layouts that a caller can select.
 */
namespace Valtatia.RetailMobility.LabelLayout
{
    public enum LayoutSelectionEnum
    {
        Layout1,
        Layout2
    }
}
