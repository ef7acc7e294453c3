// Stand-in for AvalonDock's layout model: the base of every layout element, knowing its parent and root.
namespace Xceed.Wpf.AvalonDock.Layout
{
    public abstract class LayoutElement
    {
        public LayoutElement Parent { get; internal set; }

        public LayoutRoot Root
        {
            get
            {
                LayoutElement element = this;
                while (element.Parent != null) element = element.Parent;
                return element as LayoutRoot;
            }
        }
    }
}
