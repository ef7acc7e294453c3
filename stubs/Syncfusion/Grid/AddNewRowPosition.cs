// Stand-in for Syncfusion.UI.Xaml.Grid.AddNewRowPosition: where the grid offers a row for a new record.
namespace Syncfusion.UI.Xaml.Grid
{
    public enum AddNewRowPosition
    {
        None,
        FixedRow
    }
}
