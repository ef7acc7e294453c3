// Stand-in for Bing Maps WPF's AnimationLevel, PositionOrigin and MapEventArgs.
using System;

namespace Microsoft.Maps.MapControl.WPF
{
    public enum AnimationLevel
    {
        None,
        UserInput,
        Full
    }

    /// <summary>
    /// The point of an element (fractions of its width and height) placed on its location.
    /// </summary>
    public struct PositionOrigin
    {
        public PositionOrigin(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public static PositionOrigin BottomLeft
        {
            get { return new PositionOrigin(0, 1); }
        }
    }

    public class MapEventArgs : EventArgs
    {
    }
}
