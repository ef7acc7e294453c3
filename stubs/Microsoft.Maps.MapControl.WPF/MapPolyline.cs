// Stand-in for Bing Maps WPF's MapPolyline: a line through locations; draws nothing.
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Maps.MapControl.WPF
{
    public class MapPolyline : Shape
    {
        public LocationCollection Locations { get; set; }

        protected override Geometry DefiningGeometry
        {
            get { return Geometry.Empty; }
        }
    }
}
