// Stand-in for Xceed.Wpf.Toolkit.ChildWindow: an in-window dialog, visible while its WindowState is Open.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public class ChildWindow : ContentControl
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register(nameof(Caption), typeof(string), typeof(ChildWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty CloseButtonVisibilityProperty =
            DependencyProperty.Register(nameof(CloseButtonVisibility), typeof(Visibility), typeof(ChildWindow), new PropertyMetadata(Visibility.Visible));

        public static readonly DependencyProperty IsModalProperty =
            DependencyProperty.Register(nameof(IsModal), typeof(bool), typeof(ChildWindow),
                new PropertyMetadata(false, (d, e) => (((ChildWindow)d).Parent as WindowContainer)?.UpdateModal()));

        public static readonly DependencyProperty WindowStartupLocationProperty =
            DependencyProperty.Register(nameof(WindowStartupLocation), typeof(WindowStartupLocation), typeof(ChildWindow), new PropertyMetadata(WindowStartupLocation.Manual));

        public static readonly DependencyProperty WindowStateProperty =
            DependencyProperty.Register(nameof(WindowState), typeof(WindowState), typeof(ChildWindow),
                new PropertyMetadata(WindowState.Closed, (d, e) => ((ChildWindow)d).OnWindowStateChanged((WindowState)e.NewValue)));

        public event EventHandler Closed;

        static ChildWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChildWindow), new FrameworkPropertyMetadata(typeof(ChildWindow)));
            CommandManager.RegisterClassCommandBinding(typeof(ChildWindow),
                new CommandBinding(ApplicationCommands.Close, (s, e) => ((ChildWindow)s).Close()));
        }

        public ChildWindow()
        {
            Visibility = Visibility.Collapsed;
        }

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public Visibility CloseButtonVisibility
        {
            get { return (Visibility)GetValue(CloseButtonVisibilityProperty); }
            set { SetValue(CloseButtonVisibilityProperty, value); }
        }

        public bool IsModal
        {
            get { return (bool)GetValue(IsModalProperty); }
            set { SetValue(IsModalProperty, value); }
        }

        public WindowStartupLocation WindowStartupLocation
        {
            get { return (WindowStartupLocation)GetValue(WindowStartupLocationProperty); }
            set { SetValue(WindowStartupLocationProperty, value); }
        }

        public WindowState WindowState
        {
            get { return (WindowState)GetValue(WindowStateProperty); }
            set { SetValue(WindowStateProperty, value); }
        }

        public void Show()
        {
            WindowState = WindowState.Open;
        }

        public void Close()
        {
            WindowState = WindowState.Closed;
        }

        private void OnWindowStateChanged(WindowState state)
        {
            Visibility = state == WindowState.Open ? Visibility.Visible : Visibility.Collapsed;
            (Parent as WindowContainer)?.UpdateModal();
            if (state == WindowState.Closed)
                Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
