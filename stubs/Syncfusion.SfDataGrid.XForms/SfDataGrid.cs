// Stand-in for Syncfusion's SfDataGrid (licensed, not served here), built from plain Xamarin.Forms
// views: a header row and one row per item, each cell a label bound to the column's MappingName,
// so rows follow item changes; rows are rebuilt when the collection changes, and tapping a row
// raises GridTapped with its item and index (the header is row 0).
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    /// <summary>
    /// A read-only data grid.
    /// </summary>
    public class SfDataGrid : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfDataGrid), null,
            propertyChanged: OnItemsSourceChanged);

        private readonly StackLayout m_slRows = new StackLayout { Spacing = 0 };
        private DataGridStyle m_dgsStyle = new DataGridStyle();

        public event EventHandler<GridTappedEventArgs> GridTapped;

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public ObservableCollection<GridTextColumn> Columns { get; } = new ObservableCollection<GridTextColumn>();

        public DataGridStyle GridStyle
        {
            get { return m_dgsStyle; }
            set
            {
                m_dgsStyle = value ?? new DataGridStyle();
                Rebuild();
            }
        }

        /// <summary>
        /// These six options are stored but never read in this stub, so they change nothing: every
        /// column takes an equal share of the width, columns come only from Columns, and rows can't
        /// be edited or selected, unlike Syncfusion's grid, where they set column sizing, column
        /// generation from the items, editing, navigation, scrolling and selection.
        /// </summary>
        public ColumnSizer ColumnSizer { get; set; }
        public bool AutoGenerateColumns { get; set; }
        public bool AllowEditing { get; set; }
        public NavigationMode NavigationMode { get; set; }
        public ScrollingMode ScrollingMode { get; set; }
        public SelectionMode SelectionMode { get; set; }

        public SfDataGrid()
        {
            Content = new ScrollView { Content = m_slRows };
            Columns.CollectionChanged += (sender, e) => Rebuild();
        }

        private static void OnItemsSourceChanged(BindableObject boGrid, object objOld, object objNew)
        {
            SfDataGrid dgGrid = (SfDataGrid)boGrid;

            if (objOld is INotifyCollectionChanged nccOld)
                nccOld.CollectionChanged -= dgGrid.OnCollectionChanged;
            if (objNew is INotifyCollectionChanged nccNew)
                nccNew.CollectionChanged += dgGrid.OnCollectionChanged;

            dgGrid.Rebuild();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        /// <summary>
        /// Lays out the header and one row per item.
        /// </summary>
        private void Rebuild()
        {
            m_slRows.Children.Clear();

            Grid gHeader = NewRow();
            gHeader.BackgroundColor = m_dgsStyle.GetHeaderBackgroundColor();
            for (int intColumn = 0; intColumn < Columns.Count; intColumn++)
                gHeader.Children.Add(new Label { Text = Columns[intColumn].HeaderText, FontAttributes = FontAttributes.Bold }, intColumn, 0);
            m_slRows.Children.Add(gHeader);

            if (ItemsSource == null)
                return;

            int intRowIndex = 0;
            foreach (object objItem in ItemsSource)
            {
                intRowIndex++;
                AddSeparator();

                Grid gRow = NewRow();
                gRow.BindingContext = objItem;
                for (int intColumn = 0; intColumn < Columns.Count; intColumn++)
                {
                    var lblCell = new Label();
                    lblCell.SetBinding(Label.TextProperty, Columns[intColumn].MappingName);
                    gRow.Children.Add(lblCell, intColumn, 0);
                }

                int intThisRow = intRowIndex;
                var tgrTap = new TapGestureRecognizer();
                // The index always gives column 0, whichever cell was tapped, unlike Syncfusion's
                // grid, whose RowColumnIndex gives the tapped cell's column.
                tgrTap.Tapped += (sender, e) => GridTapped?.Invoke(this, new GridTappedEventArgs(new RowColumnIndex(intThisRow, 0), objItem));
                gRow.GestureRecognizers.Add(tgrTap);

                m_slRows.Children.Add(gRow);
            }
        }

        private Grid NewRow()
        {
            GridLinesVisibility glvLines = m_dgsStyle.GetGridLinesVisibility();
            var gRow = new Grid { ColumnSpacing = (glvLines == GridLinesVisibility.Both || glvLines == GridLinesVisibility.Vertical) ? 1 : 0 };
            foreach (GridTextColumn gtcColumn in Columns)
                gRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            return gRow;
        }

        private void AddSeparator()
        {
            GridLinesVisibility glvLines = m_dgsStyle.GetGridLinesVisibility();
            if (glvLines == GridLinesVisibility.Both || glvLines == GridLinesVisibility.Horizontal)
                m_slRows.Children.Add(new BoxView { HeightRequest = 1, Color = Color.LightGray });
        }
    }
}
