// Stand-in for the Blend SDK's Microsoft.Expression.Shapes.BlockArrow: a block arrow filling its box; draws nothing.
using System.Windows.Media;
using System.Windows.Shapes;

namespace Microsoft.Expression.Shapes
{
    public class BlockArrow : Shape
    {
        protected override Geometry DefiningGeometry
        {
            get { return Geometry.Empty; }
        }
    }
}
