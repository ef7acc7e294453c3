// Stand-in for Syncfusion's cell double-tap event: the record of the row that was double-clicked.
using System;

namespace Syncfusion.UI.Xaml.Grid
{
    public delegate void GridCellDoubleTappedEventHandler(object sender, GridCellDoubleTappedEventArgs e);

    public class GridCellDoubleTappedEventArgs : EventArgs
    {
        public GridCellDoubleTappedEventArgs(object record)
        {
            Record = record;
        }

        public object Record { get; private set; }
    }
}
