// Stand-in for Xceed.Wpf.Toolkit.WindowState: whether a ChildWindow is shown.
namespace Xceed.Wpf.Toolkit
{
    public enum WindowState
    {
        Closed,
        Open
    }
}
