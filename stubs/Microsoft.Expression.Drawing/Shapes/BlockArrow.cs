// Stand-in for the Blend SDK's Microsoft.Expression.Shapes.BlockArrow: a right-pointing block arrow filling its box.
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Expression.Shapes
{
    public class BlockArrow : Shape
    {
        /// <summary>
        /// The body takes the middle half of the height and the left half of the width; the head
        /// takes the rest.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                double w = double.IsNaN(Width) ? RenderSize.Width : Width;
                double h = double.IsNaN(Height) ? RenderSize.Height : Height;
                var geometry = new StreamGeometry();
                using (var context = geometry.Open())
                {
                    context.BeginFigure(new Point(0, h * 0.25), true, true);
                    context.PolyLineTo(new[]
                    {
                        new Point(w * 0.5, h * 0.25),
                        new Point(w * 0.5, 0),
                        new Point(w, h * 0.5),
                        new Point(w * 0.5, h),
                        new Point(w * 0.5, h * 0.75),
                        new Point(0, h * 0.75)
                    }, true, false);
                }
                geometry.Freeze();
                return geometry;
            }
        }
    }
}
