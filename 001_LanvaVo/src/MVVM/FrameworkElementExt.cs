/*
 * Extension method that lets any FrameworkElement have its DataContext set through a method call.
 */
using System.Windows;

namespace LanvaVo.MVVM
{
    public static class FrameworkElementExt
    {
        public static void SetDataContext(this FrameworkElement value, object dataContext)
        {
            value.DataContext = dataContext;
        }
    }
}
