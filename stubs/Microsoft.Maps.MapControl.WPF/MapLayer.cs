// Stand-in for Bing Maps WPF's MapLayer: places each child at its location on the map.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Maps.MapControl.WPF
{
    public class MapLayer : Panel
    {
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.RegisterAttached("Position", typeof(Location), typeof(MapLayer),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static readonly DependencyProperty PositionOriginProperty =
            DependencyProperty.RegisterAttached("PositionOrigin", typeof(PositionOrigin), typeof(MapLayer),
                new FrameworkPropertyMetadata(new PositionOrigin(), FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static Location GetPosition(DependencyObject element)
        {
            return (Location)element.GetValue(PositionProperty);
        }

        public static void SetPosition(DependencyObject element, Location value)
        {
            element.SetValue(PositionProperty, value);
        }

        public static PositionOrigin GetPositionOrigin(DependencyObject element)
        {
            return (PositionOrigin)element.GetValue(PositionOriginProperty);
        }

        public static void SetPositionOrigin(DependencyObject element, PositionOrigin value)
        {
            element.SetValue(PositionOriginProperty, value);
        }

        public void AddChild(UIElement element, Location location, PositionOrigin origin)
        {
            SetPosition(element, location);
            SetPositionOrigin(element, origin);
            Children.Add(element);
        }

        internal Map ParentMap
        {
            get
            {
                DependencyObject parent = this;
                while (parent != null && !(parent is Map)) parent = VisualTreeHelper.GetParent(parent);
                return parent as Map;
            }
        }

        internal void Relayout()
        {
            InvalidateArrange();
            foreach (UIElement child in Children) child.InvalidateMeasure();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in Children)
                child.Measure(child is MapPolyline ? availableSize : new Size(double.PositiveInfinity, double.PositiveInfinity));
            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width,
                double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
        }

        /// <summary>
        /// A child with a position is put with its origin point on it; others fill the layer.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var map = ParentMap;
            foreach (UIElement child in Children)
            {
                var location = GetPosition(child);
                if (location == null || map == null)
                {
                    child.Arrange(new Rect(finalSize));
                    continue;
                }
                var point = map.Project(location, finalSize);
                var origin = GetPositionOrigin(child);
                var size = child.DesiredSize;
                child.Arrange(new Rect(new Point(point.X - origin.X * size.Width, point.Y - origin.Y * size.Height), size));
            }
            return finalSize;
        }
    }
}
