// Stand-in for Bing Maps WPF's MapPolyline: a line through locations, drawn over the map's view.
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Maps.MapControl.WPF
{
    public class MapPolyline : Shape
    {
        public static readonly DependencyProperty LocationsProperty =
            DependencyProperty.Register(nameof(Locations), typeof(LocationCollection), typeof(MapPolyline),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender));

        public LocationCollection Locations
        {
            get { return (LocationCollection)GetValue(LocationsProperty); }
            set { SetValue(LocationsProperty, value); }
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                var map = (Parent as MapLayer)?.ParentMap;
                var locations = Locations;
                var geometry = new StreamGeometry();
                if (map == null || locations == null || locations.Count == 0) return geometry;
                var size = RenderSize;
                using (var context = geometry.Open())
                {
                    context.BeginFigure(map.Project(locations[0], size), false, false);
                    context.PolyLineTo(locations.Skip(1).Select(l => map.Project(l, size)).ToList(), true, false);
                }
                geometry.Freeze();
                return geometry;
            }
        }
    }
}
