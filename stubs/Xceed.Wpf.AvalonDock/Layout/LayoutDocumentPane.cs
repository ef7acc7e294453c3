// Stand-in for AvalonDock's LayoutDocumentPane: the pane holding documents.
namespace Xceed.Wpf.AvalonDock.Layout
{
    public class LayoutDocumentPane : LayoutGroup<LayoutContent>
    {
    }
}
