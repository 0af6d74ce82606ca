// Stand-in for Syncfusion's SfPopupLayout (licensed, not served here): how the popup's header
// looks.
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public class PopupStyle
    {
        public Color HeaderBackgroundColor { get; set; } = Color.Default;
        public Color HeaderTextColor { get; set; } = Color.Default;
        public FontAttributes HeaderFontAttribute { get; set; }
        public TextAlignment HeaderTextAlignment { get; set; }
    }
}
