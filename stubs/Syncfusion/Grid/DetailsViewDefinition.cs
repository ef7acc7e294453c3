// Stand-in for Syncfusion's details view definitions: what a row shows below itself when expanded.
using System.Collections.ObjectModel;
using System.Windows;

namespace Syncfusion.UI.Xaml.Grid
{
    public class DetailsViewDefinition : ObservableCollection<TemplateViewDefinition>
    {
    }

    public class TemplateViewDefinition
    {
        public DataTemplate RowTemplate { get; set; }
    }
}
