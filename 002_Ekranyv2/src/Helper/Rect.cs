using System;

namespace Ekranyv2.Helper
{
    /// <summary>
    /// Position and size of an element on the device screen, in pixels.
    /// </summary>
    [Serializable]
    public struct Rect
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        /// <summary>
        /// The same area as a WPF rectangle, for drawing.
        /// </summary>
        public System.Windows.Rect ToRect => new System.Windows.Rect(X, Y, Width, Height);
    }
}
