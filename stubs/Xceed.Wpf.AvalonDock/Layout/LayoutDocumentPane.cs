// Stand-in for AvalonDock's LayoutDocumentPane: the pane holding documents.
namespace Xceed.Wpf.AvalonDock.Layout
{
    public class LayoutDocumentPane : LayoutGroup<LayoutContent>
    {
        public LayoutContent SelectedContent
        {
            get
            {
                foreach (var child in Children)
                    if (child.IsSelected) return child;
                return null;
            }
        }
    }
}
