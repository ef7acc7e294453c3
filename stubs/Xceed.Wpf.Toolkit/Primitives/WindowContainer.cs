// Stand-in for Xceed.Wpf.Toolkit.Primitives.WindowContainer: the panel that hosts ChildWindows (aligned, so a centred window is centred).
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit.Primitives
{
    public class WindowContainer : Grid
    {
        private static readonly Brush ModalBackground = new SolidColorBrush(Color.FromArgb(0x60, 0x80, 0x80, 0x80));

        /// <summary>
        /// While a modal child window is open the container gets a background, which takes the
        /// clicks meant for what lies under it.
        /// </summary>
        internal void UpdateModal()
        {
            bool modalOpen = Children.OfType<ChildWindow>().Any(w => w.IsModal && w.Visibility == Visibility.Visible);
            Background = modalOpen ? ModalBackground : null;
        }
    }
}
