/*
 * Provides an edit control that plugs into a hosting view through IViewChild, offering only an OK
 * button titled "Edit".
 */
using System;
using System.Windows.Controls;
using LanvaVo.MVVM;

namespace LanvaVo.View
{
    /// <summary>
    /// Interaction logic for EdycjaZestawuRzen2000.xaml
    /// </summary>
    public partial class EdycjaZestawuRzen2000 : UserControl, IViewChild
    {
        public EdycjaZestawuRzen2000()
        {
            InitializeComponent();
        }

        public VisibleButtonsFlag VisibleButtons => VisibleButtonsFlag.OkVisible;

        public string Title => "Edit";

        /// <summary>
        /// The host assigns this callback and calls it with the button pressed, and the returned
        /// CanClose decides whether the view may close.
        /// </summary>
        public Func<VisibleButtonsFlag, CanClose> ButtonClickedAction { get; set; }
    }
}
