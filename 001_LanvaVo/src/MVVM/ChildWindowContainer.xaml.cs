using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace LanvaVo.MVVM
{
    /// <summary>
    /// Content of a modal child window: the view above the buttons it asks for. A click asks the
    /// view's ButtonClickedAction whether the window may close; a closed window leaves the
    /// window container.
    /// </summary>
    public partial class ChildWindowContainer : UserControl
    {
        private readonly WindowContainer _windowContainer;
        private readonly ChildWindow _childWindow;
        private readonly IViewChild _view;

        public ChildWindowContainer(WindowContainer windowContainer, ChildWindow childWindow, IViewChild view)
        {
            InitializeComponent();
            _windowContainer = windowContainer;
            _childWindow = childWindow;
            _view = view;

            viewPresenter.Content = view;
            childWindow.Caption = view.Title;
            SetButtons();
            // Views change their buttons and focused element while shown (e.g. Send disabled
            // while a field is empty).
            if (view is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged += View_PropertyChanged;
            }
            Loaded += (sender, e) => FocusElement();

            childWindow.Closed += ChildWindow_Closed;
            windowContainer.Children.Add(childWindow);
        }

        private void SetButtons()
        {
            var buttons = _view.VisibleButtons;
            foreach (var button in new[] { okButton, saveButton, sendButton, cancelButton, closeButton })
            {
                button.Visibility = buttons.HasFlag((VisibleButtonsFlag)button.Tag) ? Visibility.Visible : Visibility.Collapsed;
            }
            sendButton.IsEnabled = !buttons.HasFlag(VisibleButtonsFlag.SendDisabled);
        }

        private void FocusElement()
        {
            (_view as IFocusableElement)?.FocusedElement?.Focus();
        }

        private void View_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IViewChild.VisibleButtons))
            {
                SetButtons();
            }
            else if (e.PropertyName == nameof(IFocusableElement.FocusedElement))
            {
                FocusElement();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var button = (VisibleButtonsFlag)((FrameworkElement)sender).Tag;
            // A view without an action closes on any button.
            if ((_view.ButtonClickedAction?.Invoke(button) ?? CanClose.Yes) == CanClose.Yes)
            {
                _childWindow.Close();
            }
        }

        private void ChildWindow_Closed(object sender, EventArgs e)
        {
            if (_view is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged -= View_PropertyChanged;
            }
            _windowContainer.Children.Remove(_childWindow);
        }
    }
}
