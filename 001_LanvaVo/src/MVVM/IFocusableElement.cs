using System.Windows;

namespace LanvaVo.MVVM
{
    /// <summary>
    /// A child view naming the element that takes the keyboard focus when it is shown.
    /// </summary>
    public interface IFocusableElement
    {
        FrameworkElement FocusedElement { get; }
    }
}
