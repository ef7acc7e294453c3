/*
 * A child view that offers only the OK button under the title "Edit"; the host can assign
 * ButtonClickedAction to receive button clicks.
 */
using Microsoft.Practices.ObjectBuilder2;
using Microsoft.Win32;
using LanvaVo.Device;
using LanvaVo.MVVM;
using LanvaVo.Resources;
using System;
using System.Windows;
using System.Windows.Controls;

namespace LanvaVo.View
{
    /// <summary>
    /// Interaction logic for EdycjaZestawuControl.xaml
    /// </summary>
    public partial class EdycjaZestawuControl : UserControl, IViewChild
    {
        public EdycjaZestawuControl()
        {
            InitializeComponent();
        }

        public VisibleButtonsFlag VisibleButtons => VisibleButtonsFlag.OkVisible;

        public string Title => "Edit";

        public Func<VisibleButtonsFlag, CanClose>? ButtonClickedAction { get; set; }
    }
}
