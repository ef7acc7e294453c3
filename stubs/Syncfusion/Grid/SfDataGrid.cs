// Stand-in for Syncfusion's SfDataGrid: hands the records, columns, add-new row and row details on to a WPF DataGrid.
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Syncfusion.UI.Xaml.Grid
{
    /// <summary>
    /// Hosts a WPF DataGrid taken from the PART_Grid template part: columns are copied to it once
    /// in OnApplyTemplate, AddNewRowPosition and DetailsViewDefinition are reapplied on each set
    /// and wait for the template, and a double-click raises CellDoubleTapped with the row's item.
    /// Unlike Syncfusion, any position but None gives WPF's add row at the end, and details show
    /// only the first definition's RowTemplate, for the selected row.
    /// </summary>
    [TemplatePart(Name = "PART_Grid", Type = typeof(DataGrid))]
    public class SfDataGrid : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(SfDataGrid), new PropertyMetadata(null));

        public static readonly DependencyProperty AutoGenerateColumnsProperty =
            DependencyProperty.Register(nameof(AutoGenerateColumns), typeof(bool), typeof(SfDataGrid), new PropertyMetadata(true));

        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register(nameof(SelectedIndex), typeof(int), typeof(SfDataGrid),
                new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private DataGrid _grid;
        private AddNewRowPosition _addNewRowPosition;
        private DetailsViewDefinition _detailsViewDefinition;

        public event GridCellDoubleTappedEventHandler CellDoubleTapped;

        static SfDataGrid()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SfDataGrid), new FrameworkPropertyMetadata(typeof(SfDataGrid)));
        }

        public SfDataGrid()
        {
            GridColumnSizer = new GridColumnSizer(this);
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public bool AutoGenerateColumns
        {
            get { return (bool)GetValue(AutoGenerateColumnsProperty); }
            set { SetValue(AutoGenerateColumnsProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public AddNewRowPosition AddNewRowPosition
        {
            get { return _addNewRowPosition; }
            set
            {
                _addNewRowPosition = value;
                ApplyToGrid();
            }
        }

        public DetailsViewDefinition DetailsViewDefinition
        {
            get { return _detailsViewDefinition; }
            set
            {
                _detailsViewDefinition = value;
                ApplyToGrid();
            }
        }

        public Columns Columns { get; } = new Columns();

        public GridColumnSizer GridColumnSizer { get; }

        /// <summary>
        /// The columns, all given in XAML, go to the grid of the template.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _grid = (DataGrid)GetTemplateChild("PART_Grid");
            _grid.MouseDoubleClick += Grid_MouseDoubleClick;
            foreach (var column in Columns) _grid.Columns.Add(column.Column);
            ApplyToGrid();
        }

        /// <summary>
        /// The add-new row and the row details (the first definition's template, shown for the
        /// selected row).
        /// </summary>
        private void ApplyToGrid()
        {
            if (_grid == null) return;
            _grid.CanUserAddRows = AddNewRowPosition != AddNewRowPosition.None;
            var details = DetailsViewDefinition?.FirstOrDefault()?.RowTemplate;
            _grid.RowDetailsTemplate = details;
            _grid.RowDetailsVisibilityMode = details == null ? DataGridRowDetailsVisibilityMode.Collapsed : DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
        }

        private void Grid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var element = e.OriginalSource as DependencyObject;
            while (element != null && !(element is DataGridRow))
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            if (element is DataGridRow row && row.Item != CollectionView.NewItemPlaceholder)
                CellDoubleTapped?.Invoke(this, new GridCellDoubleTappedEventArgs(row.Item));
        }
    }
}
