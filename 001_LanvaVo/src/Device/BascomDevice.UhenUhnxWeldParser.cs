/*
 * Fills a caller-supplied dynamic weld record from the named child elements of a UhnxWeld node,
 * turning their text into numbers, time spans, flags and a parsed location. Parse assigns fields
 * in a fixed order because some later values are built from earlier ones: the diameter and wall
 * strings, the SDR, the error flag and the details flag. The object passed by ref is both changed
 * in place and returned.
 */
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;
using Syncfusion.Windows.Shared;
using System;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace LanvaVo.Device
{
    public partial class BascomDevice : DeviceBase, IXmlSerializable
    {
        public partial class UhenBascomWeldParser
        {
            /// <summary>
            /// Each lookup takes the first element with the given name and reads its text;
            /// dateTimeParser turns the Data text into the date, and result must accept every
            /// property set here.
            /// </summary>
            public static object Parse(UhnxWeld uhnxWeld, IDateTimeParser dateTimeParser, ref dynamic result)
            {
                result.Number = uhnxWeld.Elements("Numer").FirstOrDefault().Value.ToInt();
                result.Date = dateTimeParser.ParseDateTime(uhnxWeld.Elements("Data").FirstOrDefault().Value);
                result.Operator = uhnxWeld.Elements("NazwaOperatora").FirstOrDefault().Value;
                result.ConstructionSite = uhnxWeld.Elements("NazwaBudowy").FirstOrDefault().Value;
                result.EnvironmentTemp = uhnxWeld.Elements("TempOtoczenia").FirstOrDefault().Value.ToInt();
                result.HotplateAvgTemp = uhnxWeld.Elements("TempPlytyAvg").FirstOrDefault().Value.ToInt();
                result.HotplateReqTemp = uhnxWeld.Elements("TempPlytyReq").FirstOrDefault().Value.ToInt();
                result.HotplateMinTemp = uhnxWeld.Elements("TempPlytyMin").FirstOrDefault().Value.ToInt();
                result.HotplateMaxTemp = uhnxWeld.Elements("TempPlytyMax").FirstOrDefault().Value.ToInt();
                result.DnI = uhnxWeld.Elements("RuraSrednica").FirstOrDefault().Value.ToDouble();
                // A blank or whitespace-only RuraSrednica2 means there is no second diameter, so
                // DnII stays null.
                result.DnII = (uhnxWeld.Elements("RuraSrednica2").FirstOrDefault().Value.IsNullOrWhiteSpace() ? (double?)null : uhnxWeld.Elements("RuraSrednica2").FirstOrDefault().Value.ToDouble());
                // With DnI 110 and no DnII this gives "110.0"; with DnII 90 it gives "110.0/90.0".
                // The decimal separator follows the current culture.
                result.Dn = (result.DnII != null ? string.Format("{0:F1}/{1:F1}", result.DnI, result.DnII) : string.Format("{0:F1}", result.DnI));
                result.EnI = uhnxWeld.Elements("RuraGrubosc").FirstOrDefault().Value.ToDouble();
                // EnII is always null here, so En always takes the single-value "{0:F1}" form.
                result.EnII = (double?)null;
                result.En = (result.EnII != null ? string.Format("{0:F1}/{1:F1}", result.EnI, result.EnII) : string.Format("{0:F1}", result.EnI));

                // Runs after DnI and EnI are set; the casts turn the dynamic values into doubles
                // for Calculate.
                result.SDR = StandardDimensionalRatio.Calculate((double)result.DnI, (double)result.EnI);
                result.Pmin = uhnxWeld.Elements("CisnienieP1").FirstOrDefault().Value.ToDouble();
                result.Pf = uhnxWeld.Elements("CisnieniePf").FirstOrDefault().Value.ToDouble();
                result.PI = uhnxWeld.Elements("CisnieniePI").FirstOrDefault().Value.ToDouble();
                result.PII = uhnxWeld.Elements("CisnieniePII").FirstOrDefault().Value.ToDouble();
                result.PIII = uhnxWeld.Elements("CisnieniePs").FirstOrDefault().Value.ToDouble();
                result.P2 = uhnxWeld.Elements("CisnienieP2").FirstOrDefault().Value.ToDouble();
                // T1 to T4 are read as whole seconds; for example, 90 becomes 00:01:30.
                result.T1 = new TimeSpan(0, 0, uhnxWeld.Elements("CzasT1").FirstOrDefault().Value.ToInt());
                result.T2 = new TimeSpan(0, 0, uhnxWeld.Elements("CzasT2").FirstOrDefault().Value.ToInt());
                result.T3 = new TimeSpan(0, 0, uhnxWeld.Elements("CzasT3").FirstOrDefault().Value.ToInt());
                result.T4 = new TimeSpan(0, 0, uhnxWeld.Elements("CzasT4").FirstOrDefault().Value.ToInt());
                // T5 is read as minutes instead; for example, 5 becomes 00:05:00.
                result.T5 = new TimeSpan(0, uhnxWeld.Elements("CzasT5").FirstOrDefault().Value.ToInt(), 0);
                result.WeldBeadWidth = uhnxWeld.Elements("SzerWyplywki").FirstOrDefault().Value.ToDouble();
                // Convert.ToBoolean accepts only "true" or "false" in any letter case and throws
                // on other text. The environment flags below instead compare against "true" and
                // yield false for anything else.
                result.CalibrationValidity = Convert.ToBoolean(uhnxWeld.Elements("WaznoscKalibracji").FirstOrDefault().Value);
                result.Material = uhnxWeld.Elements("RuraTypPE").FirstOrDefault().Value;
                result.Angle = uhnxWeld.Elements("Kat").FirstOrDefault().Value.ToDouble();
                result.ErrorCode = uhnxWeld.Elements("NumerBledu").FirstOrDefault().Value.ToInt();
                // Error code 7 counts as no error; every other code sets _HasError.
                result._HasError = result.ErrorCode != 7;
                result.OutdoorConditions = new OutdoorConditions
                {
                    Slonce = uhnxWeld.Elements("Srodowisko").Elements("Slonce").FirstOrDefault().Value.ToLower().Equals("true"),
                    SniegDeszcz = uhnxWeld.Elements("Srodowisko").Elements("SniegDeszcz").FirstOrDefault().Value.ToLower().Equals("true"),
                    Wiatr = uhnxWeld.Elements("Srodowisko").Elements("Wiatr").FirstOrDefault().Value.ToLower().Equals("true"),
                    Parasol = uhnxWeld.Elements("Srodowisko").Elements("Parasol").FirstOrDefault().Value.ToLower().Equals("true"),
                    Namiot = uhnxWeld.Elements("Srodowisko").Elements("Namiot").FirstOrDefault().Value.ToLower().Equals("true"),
                    Ogrzewanie = uhnxWeld.Elements("Srodowisko").Elements("Ogrzewanie").FirstOrDefault().Value.ToLower().Equals("true")
                };
                var latitude = uhnxWeld.Elements("Location").Elements("Latitude").FirstOrDefault();
                var longitude = uhnxWeld.Elements("Location").Elements("Longitude").FirstOrDefault();
                var altitude = uhnxWeld.Elements("Location").Elements("Altitude").FirstOrDefault();
                // Builds degrees-minutes-seconds text and keeps only the first character of each
                // Direction value, for example "52° 13' 5\" N, 21° 0' 30\" E, 110 m". An empty
                // Direction would make Substring throw.
                var locationString = $"{latitude.Elements("Degrees").FirstOrDefault().Value}° {latitude.Elements("Minutes").FirstOrDefault().Value}' {latitude.Elements("Seconds").FirstOrDefault().Value}\" {latitude.Elements("Direction").FirstOrDefault().Value.Substring(0, 1)}, " +
                    $"{longitude.Elements("Degrees").FirstOrDefault().Value}° {longitude.Elements("Minutes").FirstOrDefault().Value}' {longitude.Elements("Seconds").FirstOrDefault().Value}\" {longitude.Elements("Direction").FirstOrDefault().Value.Substring(0, 1)}, " +
                    $"{altitude.Elements("Meters").FirstOrDefault().Value} m";
                result.Location = Location.Parse(locationString);
                // _HasDetails reflects whether Location.Parse produced a location from the
                // assembled text.
                result._HasDetails = result.Location.HasValue;
                // Returns the same object the caller already holds through the ref parameter.
                return result;
            }
        }
    }
}
