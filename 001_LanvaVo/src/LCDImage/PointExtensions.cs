using System.Windows;

namespace LCDImage
{
    public static class PointExtensions
    {
        /// <summary>
        /// The point moved by dx and dy.
        /// </summary>
        public static Point Translate(this Point point, double dx, double dy)
        {
            return new Point(point.X + dx, point.Y + dy);
        }
    }
}
