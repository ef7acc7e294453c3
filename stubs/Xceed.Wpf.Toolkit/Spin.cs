// Stand-in for Xceed.Wpf.Toolkit's spinner events: SpinDirection and SpinEventArgs.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Only Direction is carried; the toolkit's UsingMouseWheel flag is absent.
    /// </summary>
    public enum SpinDirection
    {
        Increase,
        Decrease
    }

    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(SpinDirection direction)
        {
            Direction = direction;
        }

        public SpinDirection Direction { get; private set; }
    }
}
