// Stand-in for Bing Maps WPF's LocationRect: a box of latitudes and longitudes, kept as given.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Maps.MapControl.WPF
{
    public class LocationRect
    {
        public LocationRect(double north, double west, double south, double east)
        {
            North = north;
            West = west;
            South = south;
            East = east;
        }

        /// <summary>
        /// The smallest box holding every location.
        /// </summary>
        public LocationRect(IEnumerable<Location> locations)
        {
            var list = locations.ToList();
            North = list.Max(l => l.Latitude);
            South = list.Min(l => l.Latitude);
            West = list.Min(l => l.Longitude);
            East = list.Max(l => l.Longitude);
        }

        public double North { get; set; }

        public double West { get; set; }

        public double South { get; set; }

        public double East { get; set; }
    }
}
