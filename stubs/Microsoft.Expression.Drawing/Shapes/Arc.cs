// Stand-in for the Blend SDK's Microsoft.Expression.Shapes.Arc: a ring segment (angles in degrees clockwise from the top, thickness in pixels).
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Expression.Shapes
{
    public class Arc : Shape
    {
        public static readonly DependencyProperty StartAngleProperty =
            DependencyProperty.Register(nameof(StartAngle), typeof(double), typeof(Arc),
                new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty EndAngleProperty =
            DependencyProperty.Register(nameof(EndAngle), typeof(double), typeof(Arc),
                new FrameworkPropertyMetadata(90d, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ArcThicknessProperty =
            DependencyProperty.Register(nameof(ArcThickness), typeof(double), typeof(Arc),
                new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        public double StartAngle
        {
            get { return (double)GetValue(StartAngleProperty); }
            set { SetValue(StartAngleProperty, value); }
        }

        public double EndAngle
        {
            get { return (double)GetValue(EndAngleProperty); }
            set { SetValue(EndAngleProperty, value); }
        }

        public double ArcThickness
        {
            get { return (double)GetValue(ArcThicknessProperty); }
            set { SetValue(ArcThicknessProperty, value); }
        }

        /// <summary>
        /// The outer arc inside the element's box, closed along an inner arc ArcThickness
        /// further in; a full turn is a ring, and a thickness reaching the centre fills it.
        /// </summary>
        protected override Geometry DefiningGeometry
        {
            get
            {
                double width = double.IsNaN(Width) ? RenderSize.Width : Width;
                double height = double.IsNaN(Height) ? RenderSize.Height : Height;
                var center = new Point(width / 2, height / 2);
                double rx = width / 2, ry = height / 2;
                double irx = Math.Max(0, rx - ArcThickness), iry = Math.Max(0, ry - ArcThickness);
                double sweep = EndAngle - StartAngle;

                if (Math.Abs(sweep) >= 360)
                {
                    var ring = new GeometryGroup { FillRule = FillRule.EvenOdd };
                    ring.Children.Add(new EllipseGeometry(center, rx, ry));
                    if (ArcThickness > 0 && irx > 0 && iry > 0) ring.Children.Add(new EllipseGeometry(center, irx, iry));
                    return ring;
                }

                var geometry = new StreamGeometry();
                using (var context = geometry.Open())
                {
                    bool large = Math.Abs(sweep) > 180;
                    var direction = sweep >= 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
                    context.BeginFigure(PointAt(center, rx, ry, StartAngle), ArcThickness > 0, ArcThickness > 0);
                    context.ArcTo(PointAt(center, rx, ry, EndAngle), new Size(rx, ry), 0, large, direction, true, false);
                    if (ArcThickness > 0)
                    {
                        context.LineTo(PointAt(center, irx, iry, EndAngle), true, false);
                        context.ArcTo(PointAt(center, irx, iry, StartAngle), new Size(irx, iry), 0, large,
                            direction == SweepDirection.Clockwise ? SweepDirection.Counterclockwise : SweepDirection.Clockwise, true, false);
                    }
                }
                geometry.Freeze();
                return geometry;
            }
        }

        private static Point PointAt(Point center, double rx, double ry, double angle)
        {
            double radians = angle * Math.PI / 180;
            return new Point(center.X + rx * Math.Sin(radians), center.Y - ry * Math.Cos(radians));
        }
    }
}
