using System;

namespace LanvaVo.MVVM
{
    /// <summary>
    /// A view shown in a modal child window; the window shows the buttons it asks for and passes
    /// each click to ButtonClickedAction, which decides whether the window closes.
    /// </summary>
    public interface IViewChild : IView
    {
        VisibleButtonsFlag VisibleButtons { get; }
        Func<VisibleButtonsFlag, CanClose> ButtonClickedAction { get; }
    }
}
