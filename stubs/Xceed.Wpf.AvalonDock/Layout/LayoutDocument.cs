// Stand-in for AvalonDock's LayoutDocument: a document shown in a document pane.
namespace Xceed.Wpf.AvalonDock.Layout
{
    public class LayoutDocument : LayoutContent
    {
    }
}
