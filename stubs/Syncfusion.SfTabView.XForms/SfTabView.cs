// Stand-in for Syncfusion's SfTabView (licensed, not served here), built from plain Xamarin.Forms
// views: a row of tab headers (buttons with the icon font glyph and title) that select which
// item's content shows.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    /// <summary>
    /// Tabbed content with a header row.
    /// </summary>
    public class SfTabView : ContentView
    {
        private readonly Grid m_gLayout = new Grid { RowSpacing = 0 };
        private readonly Grid m_gHeaders = new Grid { ColumnSpacing = 0 };
        private int m_intSelectedIndex;

        public ObservableCollection<SfTabItem> Items { get; } = new ObservableCollection<SfTabItem>();
        public SelectionIndicatorSettings SelectionIndicatorSettings { get; set; } = new SelectionIndicatorSettings();
        public TabDisplayMode DisplayMode { get; set; }
        public OverflowMode OverflowMode { get; set; }
        public TabHeaderPosition TabHeaderPosition { get; set; }
        /// <summary>
        /// Never read in this stub, so swiping does not change the selected tab, unlike SfTabView,
        /// where swiping the content moves between tabs.
        /// </summary>
        public bool EnableSwiping { get; set; }
        /// <summary>
        /// Never read, and neither is OverflowMode: Rebuild gives every header an equal star
        /// column, so all headers always share the row at once, where SfTabView shows this many and
        /// scrolls the rest.
        /// </summary>
        public int VisibleHeaderCount { get; set; }
        public Color TabHeaderBackgroundColor { get; set; } = Color.Default;
        public double TabHeight { get; set; } = 48;

        public int SelectedIndex
        {
            get { return m_intSelectedIndex; }
            set
            {
                m_intSelectedIndex = value;
                Rebuild();
            }
        }

        public SfTabView()
        {
            Content = m_gLayout;
            Items.CollectionChanged += (sender, e) => Rebuild();
        }

        /// <summary>
        /// Places the selected item's content and the header row (below it when the header
        /// position is Bottom).
        /// </summary>
        private void Rebuild()
        {
            bool blnBottom = TabHeaderPosition == TabHeaderPosition.Bottom;

            m_gLayout.Children.Clear();
            m_gLayout.RowDefinitions.Clear();
            m_gLayout.RowDefinitions.Add(new RowDefinition { Height = blnBottom ? GridLength.Star : new GridLength(TabHeight) });
            m_gLayout.RowDefinitions.Add(new RowDefinition { Height = blnBottom ? new GridLength(TabHeight) : GridLength.Star });

            m_gHeaders.Children.Clear();
            m_gHeaders.ColumnDefinitions.Clear();
            m_gHeaders.BackgroundColor = TabHeaderBackgroundColor;

            for (int intIndex = 0; intIndex < Items.Count; intIndex++)
            {
                SfTabItem tiItem = Items[intIndex];
                bool blnSelected = intIndex == m_intSelectedIndex;

                if (tiItem.Content != null)
                {
                    tiItem.Content.IsVisible = blnSelected;
                    m_gLayout.Children.Add(tiItem.Content, 0, blnBottom ? 0 : 1);
                }

                int intThisIndex = intIndex;
                var btnHeader = new Button
                {
                    Text = tiItem.Title,
                    FontSize = tiItem.TitleFontSize,
                    TextColor = blnSelected ? tiItem.SelectionColor : tiItem.TitleFontColor,
                    BorderColor = blnSelected ? SelectionIndicatorSettings.Color : Color.Transparent,
                    BackgroundColor = Color.Transparent,
                    ImageSource = new FontImageSource
                    {
                        Glyph = tiItem.IconFont,
                        FontFamily = tiItem.FontIconFontFamily,
                        Color = blnSelected ? tiItem.SelectionColor : tiItem.FontIconFontColor
                    }
                };
                btnHeader.Clicked += (sender, e) => SelectedIndex = intThisIndex;

                m_gHeaders.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                m_gHeaders.Children.Add(btnHeader, intIndex, 0);
            }

            m_gLayout.Children.Add(m_gHeaders, 0, blnBottom ? 1 : 0);
        }
    }
}
