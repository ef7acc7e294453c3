/*
 * Opens modal Xceed child windows that play an opening animation each time they become visible.
 * ShowChildWindow gives the window scale, translate and rotate transforms, wraps the caller's view
 * in a ChildWindowContainer along with the host container and the window, and shows it. The
 * visibility handler then starts the ChildOpening storyboard from application resources on that
 * window.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

using LanvaVo.MVVM;

using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace LanvaVo.Services
{
    public class ChildWindowService
    {
        private readonly WindowContainer _busyCustomWindow;

        public ChildWindowService(WindowContainer busyCustomWindow)
        {
            _busyCustomWindow = busyCustomWindow;
        }

        private void cv_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (((UIElement)sender).Visibility == Visibility.Visible)
            {
                // FindResource throws if ChildOpening is not among the application resources.
                Storyboard sb = (Storyboard)Application.Current.FindResource("ChildOpening");
                sb.Begin((FrameworkElement)sender);
            }
        }

        public ChildWindow ShowChildWindow(IViewChild control)
        {
            if (_busyCustomWindow == null) return null;

            // A storyboard addressing these by index into Children finds scale at 0, translate at
            // 1 and rotate at 2.
            var transformGroup = new TransformGroup();
            transformGroup.Children.Add(new ScaleTransform());
            transformGroup.Children.Add(new TranslateTransform());
            transformGroup.Children.Add(new RotateTransform());

            // An origin of 0.5,0.5 makes scaling and rotation pivot on the window's centre.
            ChildWindow window = new ChildWindow()
            {
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                WindowStartupLocation = Xceed.Wpf.Toolkit.WindowStartupLocation.Center,
                IsModal = true,
                RenderTransform = transformGroup,
                RenderTransformOrigin = new Point(0.5, 0.5)
            };
            window.IsVisibleChanged += cv_IsVisibleChanged;
            // Unlike BusyService.ShowWindow, the window is not added to the container's children
            // here; the container reference goes to ChildWindowContainer instead.
            window.Content = new ChildWindowContainer(_busyCustomWindow, window, control);
            window.Show();

            return window;
        }
    }
}
