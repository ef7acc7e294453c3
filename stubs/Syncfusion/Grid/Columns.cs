// Stand-in for Syncfusion.UI.Xaml.Grid.Columns: the column collection of an SfDataGrid.
using System.Collections.ObjectModel;

namespace Syncfusion.UI.Xaml.Grid
{
    public class Columns : ObservableCollection<GridTextColumn>
    {
    }
}
