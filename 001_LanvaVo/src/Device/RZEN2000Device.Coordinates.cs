using System;
using System.Globalization;
using System.Text.RegularExpressions;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;

namespace LanvaVo.Device;

/// <summary>
/// Maps a hemisphere letter or a sign character to a cardinal direction; the sender tells a
/// latitude from a longitude when only a sign is given.
/// </summary>
public static class CardinalDirectionsExt
{
    public static CardinalDirection ToCardinalDirection(this string value, object sender = null)
    {
        // Letters are matched case-insensitively, so "n" and "N" give the same result; a null
        // value throws here.
        switch (value.ToUpper())
        {
            case "N":
                return CardinalDirection.North;
            case "S":
                return CardinalDirection.South;
            case "E":
                return CardinalDirection.East;
            case "W":
                return CardinalDirection.West;
            // An empty sign means positive: North for a latitude, and East for a longitude through
            // the fall-through below.
            case "":
                if (sender is Latitude)
                {
                    return CardinalDirection.North;
                };
                break;
            // A minus sign means negative: South for a latitude and West for a longitude; with no
            // sender it gives None.
            case "-":
                if (sender is Latitude)
                {
                    return CardinalDirection.South;
                }
                if (sender is Longitude)
                {
                    return CardinalDirection.West;
                }
                return CardinalDirection.None;
            // Any other text gives None, which the Latitude and Longitude setters reject with an
            // ArgumentException.
            default:
                return CardinalDirection.None;
        }

        // Reached only from the empty-string case when the sender is not a Latitude.
        if (sender is Longitude)
        {
            return CardinalDirection.East;
        }
        return CardinalDirection.None;
    }
}
/// <summary>
/// Parent to Latitude and Longitude
/// </summary>
public abstract class Coordinate
{
    /// <summary>
    /// Cardinal direction of the coordinate
    /// </summary>
    public virtual CardinalDirection Direction { get; set; }

    /// <summary>
    /// Degrees (0-180)
    /// </summary>
    public byte Degrees { get; set; } = 0;

    /// <summary>
    /// Minutes (0-60)
    /// </summary>
    public byte Minutes { get; set; } = 0;

    /// <summary>
    /// Seconds (0-60)
    /// </summary>
    public double Seconds { get; set; } = 0;

    /// <summary>
    /// True if coordinate is set to something
    /// </summary>
    public bool HasValue => (Degrees != 0 || Minutes != 0 || Math.Abs(Seconds) > 0.001);

    /// <summary>
    /// Decimal degrees value for the coordinate
    /// </summary>
    public double DecimalDegrees
    {
        // The sign comes from the enum value of Direction, so its underlying values must be
        // negative for South and West. Example: 41° 59' 7.60" S gives -(41 + 59/60 + 7.6/3600) =
        // -41.98544.
        get { return (Degrees + Minutes / 60.0 + Seconds / 3600.0) * Math.Sign((SByte)Direction); }
        set
        {
            // Direction is set first because the next steps drop the sign of the value.
            Direction = DirectionFrom(value);
            value = Math.Abs(value);
            // The casts truncate toward zero. Example: 41.98544 gives 41°, then 0.98544 * 60 =
            // 59.1264 gives 59', then 0.1264 * 60 = 7.58".
            Degrees = (byte)value;
            value = (value - Degrees) * 60.0;
            Minutes = (byte)value;
            Seconds = (value - Minutes) * 60.0;
        }
    }

    /// <summary>
    /// Each subclass maps the sign of decimal degrees to its own pair of directions; zero counts as
    /// positive.
    /// </summary>
    protected abstract CardinalDirection DirectionFrom(double dd);

    /// <summary>
    /// String representation of the coordinate
    /// </summary>
    public string DegreesMinutesSeconds
    {
        get { return ToString(); }
        // Input that does not match leaves the coordinate unchanged.
        set { Parse(value); ; }
    }

    /// <summary>
    /// Default serializer
    /// </summary>
    /// <returns>Serialized coordinate</returns>
    public override string ToString()
    {
        // A coordinate of exactly zero is indistinguishable from an unset one and prints as an
        // empty string.
        if (HasValue == false)
        {
            return "";    //return empty string if the value is not present
        }
        // The first letter of the enum name is used as the hemisphere letter, for example "North"
        // gives "N".
        return string.Format("{0}° {1}' {2}\" {3}", Degrees, Minutes, Seconds.ToString("F2", CultureInfo.InvariantCulture), Direction.ToString().Substring(0, 1));
    }

    /// <summary>
    /// String parser
    /// </summary>
    /// <param name="dms">Coordinate in string format (45° 1' 2" or 45d 1m 2s) to parse</param>
    public void Parse(string dms)
    {
        // Accepts "45° 1' 2.5\" N", "45d 1m 2.5s" or "-45 1 2.5"; a trailing letter takes
        // precedence over a leading minus.
        Regex rx = new Regex(@"(?<sign>[-]?)\s*(?<degrees>\d+)[°d ]+(?<minutes>\d+)['m ]+(?<seconds>[\.0-9]+)([""s]?\s*(?<letter>[nNsSeEwW]?)|$)", RegexOptions.IgnoreCase);
        var matches = rx.Matches(dms);
        // When nothing matches, every field keeps its previous value.
        if (matches.Count > 0)
        {
            // Without a letter, the sign is resolved with this instance as sender so that latitude
            // and longitude get their own defaults.
            Direction = string.IsNullOrEmpty(matches[0].Groups["letter"].Value) ?
                            matches[0].Groups["sign"].Value.ToCardinalDirection(this) :
                            matches[0].Groups["letter"].Value.ToCardinalDirection();
            // byte.Parse throws an OverflowException for degrees or minutes above 255.
            Degrees = byte.Parse(matches[0].Groups["degrees"].Value);
            Minutes = byte.Parse(matches[0].Groups["minutes"].Value);
            Seconds = double.Parse(matches[0].Groups["seconds"].Value, NumberStyles.Any, CultureInfo.InvariantCulture);
        }
    }
}

/// <summary>
/// Latitude coordinate
/// </summary>
public class Latitude : Coordinate
{
    private CardinalDirection _direction = CardinalDirection.North;

    /// <summary>
    /// Cardinal direction for the latitude
    /// </summary>
    public override CardinalDirection Direction
    {
        get { return _direction; }
        set
        {
            // Only North and South are allowed; any other value throws, including values coming
            // from parsing or deserialization.
            if (value == CardinalDirection.North || value == CardinalDirection.South)
            {
                _direction = value;
            }
            else
            {
                throw new ArgumentException("Cardinal direction: " + value.ToString() + " is not valid for latitude");
            }
        }
    }

    protected override CardinalDirection DirectionFrom(double dd)
    {
        return Math.Sign(dd) != -1 ? CardinalDirection.North : CardinalDirection.South;
    }
}

/// <summary>
/// Longitude coordinate
/// </summary>
public class Longitude : Coordinate
{
    private CardinalDirection _direction = CardinalDirection.East;

    /// <summary>
    /// Cardinal direction for the longitude
    /// </summary>
    public override CardinalDirection Direction
    {
        get { return _direction; }
        set
        {
            // Only East and West are allowed; any other value throws.
            if (value == CardinalDirection.East || value == CardinalDirection.West)
            {
                _direction = value;
            }
            else
            {
                throw new ArgumentException("Cardinal direction: " + value.ToString() + " is not valid for longitude");
            }
        }
    }

    protected override CardinalDirection DirectionFrom(double dd)
    {
        return Math.Sign(dd) != -1 ? CardinalDirection.East : CardinalDirection.West;
    }
}

/// <summary>
/// Altitude (in meters)
/// </summary>
public class Altitude
{
    /// <summary>
    /// Altitudes within 0.01 m of zero count as unset and print as an empty string.
    /// </summary>
    public bool HasValue => Math.Abs(Meters) > 0.01;

    public double Meters { get; set; } = 0.0;

    /// <summary>
    /// Default serializer
    /// </summary>
    /// <returns>Altitude in meters (123.4 m) or empty string</returns>
    public override string ToString()
    {
        if (HasValue == false)
        {
            return "";    //return empty string if the value is not present
        }
        return Meters.ToString("F1", CultureInfo.InvariantCulture) + " m";
    }

    /// <summary>
    /// Altitude parser
    /// </summary>
    /// <param name="meters">123.4</param>
    public void Parse(string meters)
    {
        // The pattern has no sign, so "-12 m" parses as 12.
        Regex rx = new Regex(@"(?<meters>[0-9.]+)[m ]*", RegexOptions.IgnoreCase);
        var matches = rx.Matches(meters);
        // When nothing matches, Meters keeps its previous value.
        if (matches.Count > 0)
        {
            Meters = double.Parse(matches[0].Groups["meters"].Value, NumberStyles.Any, CultureInfo.InvariantCulture);
        }
    }
}

/// <summary>
/// Location class with lat, long, alt and comment
/// </summary>
public class Location
{
    /// <summary>
    /// Latitude
    /// </summary>
    public Latitude Latitude { get; set; } = new Latitude();

    /// <summary>
    /// Longitude
    /// </summary>
    public Longitude Longitude { get; set; } = new Longitude();

    /// <summary>
    /// Altitude (in meters)
    /// </summary>
    public Altitude Altitude { get; set; } = new Altitude();

    /// <summary>
    /// Optional comment
    /// </summary>
    public string Comment { get; set; } = string.Empty;

    /// <summary>
    /// Default constructor
    /// </summary>
    public Location()
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="location">Location string in the format "0°0'0.00" N, 0°0'0.00" E, 100 m"</param>
    public Location(string location) : this(location.Split(',')[0], location.Split(',')[1], location.Split(',')[2])
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="location">Location string in the format "0°0'0.00" N, 0°0'0.00" E"</param>
    /// <param name="altitude">String in format eg. "100 m"</param>
    public Location(string location, string altitude) : this(location.Split(',')[0], location.Split(',')[1], altitude)
    {
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="latitude"></param>
    /// <param name="longitude"></param>
    /// <param name="altitude"></param>
    public Location(string latitude, string longitude, string altitude)
    {
        // The constructors taking one location string split it on commas and need at least the
        // expected number of parts, or an IndexOutOfRangeException is thrown.
        Latitude.Parse(latitude);
        Longitude.Parse(longitude);
        Altitude.Parse(altitude);
    }

    /// <summary>
    /// Default serializer
    /// </summary>
    /// <returns>String representation in the format "41°59'7.60" N, 21°23'21.96" E, 233.0 m"</returns>
    public override string ToString()
    {
        // The comment is appended in square brackets only when it is not empty.
        var comment = string.IsNullOrEmpty(Comment) ? "" : " [" + Comment + "]";
        return string.Format("{0}, {1}, {2}{3}", Latitude, Longitude, Altitude, comment);
    }

    /// <summary>
    /// Coordinates
    /// </summary>
    /// <returns>String representation in the format "41°59'7.60" N, 21°23'21.96" E"</returns>
	public string Coordinates => Latitude.HasValue && Longitude.HasValue ? string.Format("{0}, {1}", Latitude, Longitude) : string.Format("{0}{1}", Latitude, Longitude);

    public bool HasValue => Latitude.HasValue || Longitude.HasValue || Altitude.HasValue;

    /// <summary>
    /// Writes the location as a structure with the given id
    /// </summary>
    public void Serialize(BinarySerializer ser, byte id)
    {
        // Layout: struct id holds 1 = latitude {1 sign, 2 deg, 3 min, 4 sec as double}, 2 =
        // longitude with the same fields, and 3 = altitude.
        ser.WriteBeginStruct(id);

        ser.WriteBeginStruct(1);
        // The direction is written as a sign of -1, 0 or +1 rather than as the enum value itself.
        ser.WriteData((byte)1, (sbyte)Math.Sign((sbyte)Latitude.Direction));
        ser.WriteData((byte)2, Latitude.Degrees);
        ser.WriteData((byte)3, Latitude.Minutes);
        ser.WriteDataDoublePC(4, Latitude.Seconds);
        ser.WriteEndData();

        ser.WriteBeginStruct(2);
        ser.WriteData((byte)1, (sbyte)Math.Sign((sbyte)Longitude.Direction));
        ser.WriteData((byte)2, Longitude.Degrees);
        ser.WriteData((byte)3, Longitude.Minutes);
        ser.WriteDataDoublePC(4, Longitude.Seconds);
        ser.WriteEndData();

        ser.WriteDataDoublePC(3, Altitude.Meters);
        // Closes the outer struct opened with id; the begin and end calls must stay balanced.
        ser.WriteEndData();
    }

    /// <summary>
    /// Reads the location from a structure
    /// </summary>
    public void Deserialize(SerializableStruct ser)
    {
        if (ser.ExistsID(1))
        {
            var latitude = ser.GetData<SerializableStruct>((byte)1);
            Latitude.Direction = CastDirection(latitude.GetData<object>((byte)1), CardinalDirection.South, CardinalDirection.North);
            Latitude.Degrees = latitude.GetData<byte>((byte)2);
            Latitude.Minutes = latitude.GetData<byte>((byte)3);
            // Seconds come in three encodings: whole seconds with hundredths in id 5, whole
            // seconds with thousandths in id 6, or a double in id 4. Example: 7 and 60 in ids 4
            // and 5 give 7.60.
            if (latitude.ExistsID(5))
            {
                Latitude.Seconds = latitude.GetData<byte>((byte)4) + latitude.GetData<byte>((byte)5) / 100.0;
            }
            else if (latitude.ExistsID(6))
            {
                Latitude.Seconds = latitude.GetData<byte>((byte)4) + latitude.GetData<ushort>((byte)6) / 1000.0;
            }
            else
            {
                Latitude.Seconds = latitude.GetData<double>((byte)4);
            }
        }

        if (ser.ExistsID(2))
        {
            var longitude = ser.GetData<SerializableStruct>((byte)2);
            Longitude.Direction = CastDirection(longitude.GetData<object>((byte)1), CardinalDirection.West, CardinalDirection.East);
            Longitude.Degrees = longitude.GetData<byte>((byte)2);
            Longitude.Minutes = longitude.GetData<byte>((byte)3);
            if (longitude.ExistsID(5))
            {
                Longitude.Seconds = longitude.GetData<byte>((byte)4) + longitude.GetData<byte>((byte)5) / 100.0;
            }
            else if (longitude.ExistsID(6))
            {
                Longitude.Seconds = longitude.GetData<byte>((byte)4) + longitude.GetData<ushort>((byte)6) / 1000.0;
            }
            else
            {
                Longitude.Seconds = longitude.GetData<double>((byte)4);
            }
        }

        // Altitude is read without an ExistsID check, unlike the coordinates.
        Altitude.Meters = ser.GetData<double>((byte)3);
    }

    /// <summary>
    /// Accepts the sign stored either as a byte or as an sbyte; any other type, or a non-negative
    /// value, gives whenPlus.
    /// </summary>
    private CardinalDirection CastDirection(object sign, CardinalDirection whenMinus, CardinalDirection whenPlus)
    {
        var direction = whenPlus;
        sbyte value = 0;
        if (sign is byte unsignedSign)
        {
            // A byte of 255 or more than 127 reinterprets as negative, for example 255 becomes -1.
            value = (sbyte)unsignedSign;
        }
        if (sign is sbyte signedSign)
        {
            value = signedSign;
        }
        if (value < 0)
        {
            direction = whenMinus;
        }
        return direction;
    }

    /// <summary>
    /// Parses a location string in the format "0°0'0.00" N, 0°0'0.00" E, 100 m"
    /// </summary>
    public static Location Parse(string str)
    {
        // A null string gives an empty Location; a string with fewer than three comma-separated
        // parts throws.
        if (str != null)
        {
            var parts = str.Split(',');
            return new Location(parts[0], parts[1], parts[2]);
        }
        return new Location();
    }
}
