/*
 * User control for an add-language dialog that exposes OK and Cancel button flags, a fixed title
 * and a settable click callback through IViewChild.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LanvaVo.MVVM;

namespace LanvaVo.View
{
    /// <summary>
    /// Interaction logic for LanguageNameMessage.xaml
    /// </summary>
    public partial class LanguageNameMessage : UserControl, IViewChild
    {
        

        public LanguageNameMessage()
        {
            InitializeComponent();
        }

        public VisibleButtonsFlag VisibleButtons { get { return VisibleButtonsFlag.OkVisible | VisibleButtonsFlag.CancelVisible; } }
        

        /// <summary>
        /// Nothing here assigns this, so it stays null until it is set from outside.
        /// </summary>
        public Func<VisibleButtonsFlag, CanClose> ButtonClickedAction { get; set; }

        public string Title
        {
            get { return "Add lanuguage"; }
        }
    }
}
