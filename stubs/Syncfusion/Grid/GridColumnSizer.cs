// Stand-in for Syncfusion.UI.Xaml.Grid.GridColumnSizer: sizes the grid's columns to share its width.
using System.Windows.Controls;

namespace Syncfusion.UI.Xaml.Grid
{
    public class GridColumnSizer
    {
        private readonly SfDataGrid _grid;

        internal GridColumnSizer(SfDataGrid grid)
        {
            _grid = grid;
        }

        /// <summary>
        /// Sizes the columns again, each taking an equal share of the width.
        /// </summary>
        public void Refresh()
        {
            foreach (var column in _grid.Columns)
                column.Column.Width = new DataGridLength(1, DataGridLengthUnitType.Star);
        }
    }
}
