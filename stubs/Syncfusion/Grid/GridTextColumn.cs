// Stand-in for Syncfusion's grid columns: a column shows the record property named by MappingName.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Syncfusion.UI.Xaml.Grid
{
    public abstract class GridColumn : DependencyObject
    {
        public static readonly DependencyProperty MappingNameProperty =
            DependencyProperty.Register(nameof(MappingName), typeof(string), typeof(GridColumn), new PropertyMetadata(null, OnChanged));

        public static readonly DependencyProperty HeaderTextProperty =
            DependencyProperty.Register(nameof(HeaderText), typeof(string), typeof(GridColumn), new PropertyMetadata(null, OnChanged));

        public static readonly DependencyProperty IsHiddenProperty =
            DependencyProperty.Register(nameof(IsHidden), typeof(bool), typeof(GridColumn), new PropertyMetadata(false, OnChanged));

        private DataGridColumn _column;

        public string MappingName
        {
            get { return (string)GetValue(MappingNameProperty); }
            set { SetValue(MappingNameProperty, value); }
        }

        public string HeaderText
        {
            get { return (string)GetValue(HeaderTextProperty); }
            set { SetValue(HeaderTextProperty, value); }
        }

        public bool IsHidden
        {
            get { return (bool)GetValue(IsHiddenProperty); }
            set { SetValue(IsHiddenProperty, value); }
        }

        protected abstract DataGridColumn CreateColumn(Binding binding);

        /// <summary>
        /// The WPF column that shows this column in the grid.
        /// </summary>
        internal DataGridColumn Column
        {
            get
            {
                if (_column == null)
                {
                    _column = CreateColumn(new Binding(MappingName ?? "."));
                    Apply();
                }
                return _column;
            }
        }

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var column = (GridColumn)d;
            if (column._column != null)
            {
                if (e.Property == MappingNameProperty && column._column is DataGridBoundColumn bound)
                    bound.Binding = new Binding(column.MappingName ?? ".");
                column.Apply();
            }
        }

        private void Apply()
        {
            _column.Header = HeaderText ?? MappingName;
            _column.Visibility = IsHidden ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    public class GridTextColumn : GridColumn
    {
        protected override DataGridColumn CreateColumn(Binding binding)
        {
            return new DataGridTextColumn { Binding = binding };
        }
    }
}
