/*
 * An Entry with one extra two-way bindable bool, MakeFocus, registered under the name Focus; this
 * class only stores the value and adds no focusing behavior of its own.
 */
using Xamarin.Forms;

namespace RetailMobility.Custom_Controls
{
    public class BoxedEntry : Entry
    {

        public static readonly BindableProperty MakeFocusProperty = BindableProperty.Create("Focus",
            typeof(bool),
            typeof(BoxedEntry),
            default(bool), BindingMode.TwoWay);


        public bool MakeFocus
        {
            get
            {
                return (bool)GetValue(MakeFocusProperty);
            }
            set
            {
                SetValue(MakeFocusProperty, value);
            }
        }

    }
}
