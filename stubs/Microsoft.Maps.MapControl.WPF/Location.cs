// Stand-in for Bing Maps WPF's Location and LocationCollection: a geographic position in degrees (altitude in metres).
using System.Collections.ObjectModel;
using System.Globalization;

namespace Microsoft.Maps.MapControl.WPF
{
    public class Location
    {
        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public Location(double latitude, double longitude, double altitude)
            : this(latitude, longitude)
        {
            Altitude = altitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", Latitude, Longitude, Altitude);
        }
    }

    public class LocationCollection : ObservableCollection<Location>
    {
    }
}
