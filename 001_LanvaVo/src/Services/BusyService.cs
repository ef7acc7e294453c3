/*
 * Drives a tab-level and a window-level BusyIndicator overlay that share one status TextBlock, and
 * hosts modal Xceed child windows in a WindowContainer. Overlay changes are marshalled onto the
 * container's dispatcher so callers may run on any thread, and exceptions inside those callbacks
 * are swallowed. Showing the window overlay also raises the tab overlay, and hiding it lowers
 * both.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace LanvaVo.Services
{
    public class BusyService
    {
        private readonly BusyIndicator _busyWindow;
        private readonly BusyIndicator _busyTab;
        private readonly WindowContainer _busyCustomWindow;
        private readonly TextBlock _busyText;

        public Dispatcher Dispatcher { get; private set; }

        public BusyService(BusyIndicator busyTab, BusyIndicator busyWindow, WindowContainer busyCustomWindow)
        {
            _busyCustomWindow = busyCustomWindow;
            _busyWindow = busyWindow;
            _busyTab = busyTab;
            // The text block is found by name through the tab indicator, and both overlays write
            // their message into this one element.
            _busyText = (TextBlock)((System.Windows.FrameworkElement)busyTab).FindName("BusyText");
            // Every overlay update below is queued on this dispatcher, the one that owns the
            // container.
            Dispatcher = ((System.Windows.Threading.DispatcherObject)busyCustomWindow).Dispatcher;
        }
        public void ShowBusyTab(string content)
        {
            // Invoke is synchronous, so the tab overlay is up before ShowBusyTab returns; the
            // other methods use BeginInvoke and return at once.
            Dispatcher?.Invoke(() =>
            {
                try
                {
                    _busyText.Text = content;
                    _busyTab.Visibility = Visibility.Visible;
                    _busyTab.IsBusy = true;
                }
                catch { }
            }, DispatcherPriority.Send);
        }

        public void HideBusyTab()
        {
            // Send is the highest dispatcher priority, so this runs ahead of pending work, unlike
            // HideBusyWindow and UpdateBusyText, which use the default priority.
            Dispatcher?.BeginInvoke(new Action(() =>
            {
                try
                {
                    _busyTab.Visibility = Visibility.Collapsed;
                    _busyTab.IsBusy = false;
                }
                catch (Exception) { }
            }), DispatcherPriority.Send);
        }

        public void ShowBusyWindow(string content)
        {
            Dispatcher?.BeginInvoke(new Action(() =>
            {
                try
                {
                    _busyText.Text = content;
                    _busyWindow.Visibility = Visibility.Visible;
                    _busyWindow.IsBusy = true;
                    // The tab overlay is raised too, so a later HideBusyTab on its own would leave
                    // the window overlay still showing.
                    _busyTab.Visibility = Visibility.Visible;
                    _busyTab.IsBusy = true;
                }
                catch { }
            }), DispatcherPriority.Send);
        }

        public void HideBusyWindow()
        {
            Dispatcher?.BeginInvoke(new Action(() =>
            {
                try
                {
                    _busyTab.Visibility = Visibility.Collapsed;
                    _busyTab.IsBusy = false;
                    _busyWindow.Visibility = Visibility.Collapsed;
                    _busyWindow.IsBusy = false;
                }
                catch { }
            }));
        }

        public void UpdateBusyText(string content)
        {
            Dispatcher?.BeginInvoke(new Action(() =>
            {
                try
                {
                    _busyText.Text = content;
                } catch { }
            }));
        }

        public ChildWindow ShowWindow(FrameworkElement control, string caption = "", bool showCloseButton = false)
        {
            // Without a container there is nowhere to host the window, so null comes back and
            // callers must check for it.
            if (_busyCustomWindow == null) return null;

            ChildWindow window = new ChildWindow()
            {
                CloseButtonVisibility = showCloseButton ? Visibility.Visible : Visibility.Collapsed,
                Caption = caption,
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                WindowStartupLocation = Xceed.Wpf.Toolkit.WindowStartupLocation.Center,
                Content = control,
            };
            // The window is hosted by adding it to the container's children, and IsModal is set
            // after that, before Show.
            _busyCustomWindow.Children.Add(window);
            window.Closed += Child_Closed;
            window.IsModal = true;
            window.Show();
            return window;
        }

        private void Child_Closed(object sender, EventArgs e)
        {

        }
    }
}
