// Stand-in for AvalonDock's LayoutPanel: a group of panes laid out in one orientation.
using System.Windows.Controls;

namespace Xceed.Wpf.AvalonDock.Layout
{
    public class LayoutPanel : LayoutGroup<LayoutElement>
    {
        public Orientation Orientation { get; set; }
    }
}
