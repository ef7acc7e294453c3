// Stand-in for Bing Maps WPF's MapLayer: holds the elements put on the map, without placing them at their locations.
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Maps.MapControl.WPF
{
    public class MapLayer : Grid
    {
        public void AddChild(UIElement element, Location location, PositionOrigin origin)
        {
            Children.Add(element);
        }
    }
}
