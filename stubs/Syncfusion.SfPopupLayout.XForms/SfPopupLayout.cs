// Stand-in for Syncfusion's SfPopupLayout (licensed, not served here), built from plain
// Xamarin.Forms views: shows its Content, and while IsOpen shows the PopupView's header and the
// content made from its ContentTemplate on top, bound to the layout's BindingContext.
using Xamarin.Forms;

namespace Syncfusion.XForms.PopupLayout
{
    /// <summary>
    /// Content with a popup over it.
    /// </summary>
    public class SfPopupLayout : Grid
    {
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(SfPopupLayout), false,
            propertyChanged: (boLayout, objOld, objNew) => ((SfPopupLayout)boLayout).ShowPopup((bool)objNew));

        private View m_vContent;
        private StackLayout m_slPopup;

        public PopupView PopupView { get; set; } = new PopupView();
        public bool StaysOpen { get; set; }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public View Content
        {
            get { return m_vContent; }
            set
            {
                if (m_vContent != null)
                    Children.Remove(m_vContent);
                m_vContent = value;
                if (m_vContent != null)
                    Children.Insert(0, m_vContent);
            }
        }

        /// <summary>
        /// Builds the popup on first opening, then shows or hides it.
        /// </summary>
        private void ShowPopup(bool blnOpen)
        {
            if (blnOpen && m_slPopup == null)
            {
                PopupStyle psStyle = PopupView.PopupStyle;
                m_slPopup = new StackLayout
                {
                    BackgroundColor = Color.White,
                    VerticalOptions = LayoutOptions.Center,
                    HeightRequest = PopupView.HeightRequest
                };
                m_slPopup.Children.Add(new Label
                {
                    Text = PopupView.HeaderTitle,
                    BackgroundColor = psStyle.HeaderBackgroundColor,
                    TextColor = psStyle.HeaderTextColor,
                    FontAttributes = psStyle.HeaderFontAttribute,
                    HorizontalTextAlignment = psStyle.HeaderTextAlignment
                });
                if (PopupView.ContentTemplate != null)
                    m_slPopup.Children.Add((View)PopupView.ContentTemplate.CreateContent());
                Children.Add(m_slPopup);
            }

            if (m_slPopup != null)
                m_slPopup.IsVisible = blnOpen;
        }
    }
}
