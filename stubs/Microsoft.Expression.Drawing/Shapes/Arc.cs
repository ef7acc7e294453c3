// Stand-in for the Blend SDK's Microsoft.Expression.Shapes.Arc: a ring segment (angles in degrees, thickness in pixels); draws nothing.
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Expression.Shapes
{
    public class Arc : Shape
    {
        public double StartAngle { get; set; }

        public double EndAngle { get; set; }

        public double ArcThickness { get; set; }

        protected override Geometry DefiningGeometry
        {
            get { return Geometry.Empty; }
        }
    }
}
