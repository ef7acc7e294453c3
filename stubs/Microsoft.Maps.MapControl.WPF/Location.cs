// Stand-in for Bing Maps WPF's Location and LocationCollection: a geographic position in degrees (altitude in metres).
using System.Collections.ObjectModel;

namespace Microsoft.Maps.MapControl.WPF
{
    public class Location
    {
        public Location(double latitude, double longitude, double altitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Altitude = altitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Altitude { get; set; }
    }

    public class LocationCollection : ObservableCollection<Location>
    {
    }
}
