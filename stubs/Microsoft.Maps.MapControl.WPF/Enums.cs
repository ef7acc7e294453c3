// Stand-in for Bing Maps WPF's AnimationLevel, PositionOrigin and MapEventArgs.
using System;

namespace Microsoft.Maps.MapControl.WPF
{
    public enum AnimationLevel
    {
        None
    }

    /// <summary>
    /// The point of an element placed on its location; the stand-in places nothing.
    /// </summary>
    public struct PositionOrigin
    {
        public static PositionOrigin BottomLeft
        {
            get { return new PositionOrigin(); }
        }
    }

    public class MapEventArgs : EventArgs
    {
    }
}
