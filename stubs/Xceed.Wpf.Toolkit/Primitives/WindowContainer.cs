// Stand-in for Xceed.Wpf.Toolkit.Primitives.WindowContainer: the panel that hosts ChildWindows (aligned, so a centred window is centred).
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit.Primitives
{
    public class WindowContainer : Grid
    {
    }
}
