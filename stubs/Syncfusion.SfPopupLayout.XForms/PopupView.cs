// Stand-in for Syncfusion's SfPopupLayout (licensed, not served here): the popup's header, style
// and the template of its content.
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    public class PopupView
    {
        public string HeaderTitle { get; set; }
        public double HeightRequest { get; set; } = -1;
        public bool ShowCloseButton { get; set; }
        public bool ShowFooter { get; set; }
        public PopupStyle PopupStyle { get; set; } = new PopupStyle();
        public DataTemplate ContentTemplate { get; set; }
    }
}
