// Stand-in for Xceed.Wpf.Toolkit.ChildWindow: an in-window dialog, visible between Show and Close.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Starts collapsed; Show makes it visible and Close collapses it and raises Closed once, each
    /// asking a parent WindowContainer to update its modal backdrop. WindowStartupLocation is only
    /// stored, not applied.
    /// </summary>
    public class ChildWindow : ContentControl
    {
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register(nameof(Caption), typeof(string), typeof(ChildWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty CloseButtonVisibilityProperty =
            DependencyProperty.Register(nameof(CloseButtonVisibility), typeof(Visibility), typeof(ChildWindow), new PropertyMetadata(Visibility.Visible));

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

        public bool IsModal { get; set; }

        public WindowStartupLocation WindowStartupLocation { get; set; }

        public void Show()
        {
            Visibility = Visibility.Visible;
            (Parent as WindowContainer)?.UpdateModal();
        }

        /// <summary>
        /// Hides the window and raises Closed; closing a closed window does nothing.
        /// </summary>
        public void Close()
        {
            if (Visibility != Visibility.Visible) return;
            Visibility = Visibility.Collapsed;
            (Parent as WindowContainer)?.UpdateModal();
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
