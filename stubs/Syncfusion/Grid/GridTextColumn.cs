// Stand-in for Syncfusion's GridTextColumn: a column showing the record property named by MappingName.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Syncfusion.UI.Xaml.Grid
{
    public class GridTextColumn
    {
        private bool _isHidden;
        private DataGridColumn _column;

        public string MappingName { get; set; }

        public string HeaderText { get; set; }

        public bool IsHidden
        {
            get { return _isHidden; }
            set
            {
                _isHidden = value;
                if (_column != null) _column.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// The WPF column that shows this column in the grid; the header is the mapping name
        /// when no header text is given.
        /// </summary>
        internal DataGridColumn Column
        {
            get
            {
                return _column ?? (_column = new DataGridTextColumn
                {
                    Binding = new Binding(MappingName),
                    Header = HeaderText ?? MappingName,
                    Visibility = IsHidden ? Visibility.Collapsed : Visibility.Visible
                });
            }
        }
    }
}
