/*
 * Dialog for choosing the paths of three external programming executables, bound to itself as
 * DataContext. Each path property raises PropertyChanged only when its value really changes. Each
 * browse button opens a file dialog pre-filled with the expected executable name. The dialog
 * starts in the current path's folder, or in the application folder when no path is set.
 * Cancelling keeps the old path. The default button action allows closing for any button.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using LanvaVo.Annotations;
using Microsoft.Win32;
using LanvaVo.MVVM;
using LanvaVo.Resources;

namespace LanvaVo.View
{
    public partial class ToolsPathDialog : IViewChild, INotifyPropertyChanged
    {
        public ToolsPathDialog()
        {
            InitializeComponent();
            DataContext = this;
            // Default close policy; a host may replace it through the property.
            ButtonClickedAction = OnButtonClicked;
        }

        public string Title => Lang.ToolsPathSettings;

        /// <summary>
        /// Close, OK and Cancel are all shown by default.
        /// </summary>
        private VisibleButtonsFlag _visibleButtons = VisibleButtonsFlag.CloseVisible | VisibleButtonsFlag.OkVisible | VisibleButtonsFlag.CancelVisible;

        public VisibleButtonsFlag VisibleButtons
        {
            get => _visibleButtons;
            set
            {
                if (_visibleButtons == value)
                    return;
                _visibleButtons = value;
                OnPropertyChanged(nameof(VisibleButtons));
            }
        }

        private Func<VisibleButtonsFlag, CanClose> _buttonClickedAction;

        public Func<VisibleButtonsFlag, CanClose> ButtonClickedAction
        {
            get => _buttonClickedAction;
            set
            {
                // Delegate equality compares target and method, so assigning the same handler
                // again raises no notification.
                if (Equals(_buttonClickedAction, value))
                    return;
                _buttonClickedAction = value;
                OnPropertyChanged(nameof(ButtonClickedAction));
            }
        }

        /// <summary>
        /// Returns Yes for every button; the chosen paths are not checked before closing.
        /// </summary>
        public CanClose OnButtonClicked(VisibleButtonsFlag button)
        {
            return CanClose.Yes;
        }

        private string _atprogramPath;

        public string AtprogramPath
        {
            get => _atprogramPath;
            set
            {
                // Ordinal comparison: null to null counts as unchanged, while null to an empty
                // string raises a notification.
                if (string.Equals(_atprogramPath, value))
                    return;
                _atprogramPath = value;
                OnPropertyChanged(nameof(AtprogramPath));
            }
        }

        private string _avrdudePath;

        public string AvrdudePath
        {
            get => _avrdudePath;
            set
            {
                if (string.Equals(_avrdudePath, value))
                    return;
                _avrdudePath = value;
                OnPropertyChanged(nameof(AvrdudePath));
            }
        }

        private string _StlinkcliPath;

        public string StlinkcliPath
        {
            get => _StlinkcliPath;
            set
            {
                if (string.Equals(_StlinkcliPath, value))
                    return;
                _StlinkcliPath = value;
                OnPropertyChanged(nameof(StlinkcliPath));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The result is assigned back, so a cancelled dialog returns the same string and the
        /// setter skips notification.
        /// </summary>
        private void Atprogram_OnClick(object sender, RoutedEventArgs e)
        {
            AtprogramPath = SelectProgramPath(@"atprogram.exe", AtprogramPath);
        }

        private void Avrdude_OnClick(object sender, RoutedEventArgs e)
        {
            AvrdudePath = SelectProgramPath(@"avrdude.exe", AvrdudePath);
        }
        private void Stlinkcli_OnClick(object sender, RoutedEventArgs e)
        {
            StlinkcliPath = SelectProgramPath(@"st-link_cli.exe", StlinkcliPath);
        }

        private string SelectProgramPath(string exeName, string fileName)
        {
            // For "C:\tools\avrdude.exe" the start folder is "C:\tools". A bare file name yields
            // an empty directory, which the check below leaves unset.
            string exeDir = string.IsNullOrEmpty(fileName) ? System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) : System.IO.Path.GetDirectoryName(fileName);
            OpenFileDialog dlg = new OpenFileDialog
            {
                Filter = @"EXE|*.exe",
                FileName = exeName
            };
            if (!string.IsNullOrEmpty(exeDir))
            {
                dlg.InitialDirectory = exeDir;
            }
            // ShowDialog returns bool?, so comparing with true treats both false and null as
            // cancel.
            if (dlg.ShowDialog() == true)
            {
                fileName = dlg.FileName;
            }
            return fileName;
        }
    }
}
