/*
 * Copies the attributes of one weld record onto a caller-supplied dynamic object, converting each
 * to an int, double, time span, boolean or parsed value, and derives display and flag fields from
 * them. The object is filled in place through the ref parameter and also returned. Ints and
 * doubles use a null-conditional chain, so a missing attribute leaves that member null instead of
 * throwing. Derived fields are assigned after the fields they read.
 */
using OxyPlot.Series;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using System.Xml.Serialization;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;

namespace LanvaVo.Device
{
    public partial class BascomDevice : DeviceBase, IXmlSerializable
    {
        public partial class UhenBascomWeldParser
        {
            /// <summary>
            /// Each lookup takes the first attribute of that name and ignores any duplicates. Every
            /// member set here overwrites what the object already held.
            /// </summary>
            public static dynamic Parse(UhxWeld uhxWeld, IDateTimeParser dateTimeParser, ref dynamic result)
            {
                result.Number = uhxWeld.Attributes("Number").FirstOrDefault()?.Value.ToInt();
                // The attribute text, or null when it is absent, goes straight to the injected
                // parser.
                result.Date = dateTimeParser.ParseDateTime(uhxWeld.Attributes("Date").FirstOrDefault()?.Value);
                result.Operator = uhxWeld.Attributes("Operator").FirstOrDefault()?.Value;
                result.ConstructionSite = uhxWeld.Attributes("ConstructionSite").FirstOrDefault()?.Value;
                result.EnvironmentTemp = uhxWeld.Attributes("EnvironmentTemp").FirstOrDefault()?.Value.ToInt();
                result.HotplateAvgTemp = uhxWeld.Attributes("HotplateAvgTemp").FirstOrDefault()?.Value.ToInt();
                result.HotplateReqTemp = uhxWeld.Attributes("HotplateReqTemp").FirstOrDefault()?.Value.ToInt();
                result.HotplateMinTemp = uhxWeld.Attributes("HotplateMinTemp").FirstOrDefault()?.Value.ToInt();
                result.HotplateMaxTemp = uhxWeld.Attributes("HotplateMaxTemp").FirstOrDefault()?.Value.ToInt();
                result.DnI = uhxWeld.Attributes("DnI").FirstOrDefault()?.Value.ToDouble();
                result.DnII = uhxWeld.Attributes("DnII").FirstOrDefault()?.Value.ToDouble();
                // Dn keeps the raw attribute text, while DnI and DnII hold numbers.
                result.Dn = uhxWeld.Attributes("Dn").FirstOrDefault()?.Value;
                result.EnI = uhxWeld.Attributes("EnI").FirstOrDefault()?.Value.ToDouble();
                result.EnII = uhxWeld.Attributes("EnII").FirstOrDefault()?.Value.ToDouble();
                // Both wall values are shown when the second side is present. For example, EnI 5.8
                // and EnII 6.0 give "5.8/6.0", and EnI alone gives "5.8". A null value formats as
                // empty text.
                result.En = result.EnII != null ? string.Format("{0:F1}/{1:F1}", result.EnI, result.EnII) : string.Format("{0:F1}", result.EnI);
                // Only the first side's diameter and wall feed the ratio. If either is missing,
                // SdrI is 0 rather than null. SDR is its one-decimal text, as the line parser writes it.
                result.SdrI = result.DnI != null && result.EnI != null ? StandardDimensionalRatio.Calculate((double)result.DnI, (double)result.EnI) : 0d;
                result.SDR = $"{result.SdrI:F1}";
                result.Pmin = uhxWeld.Attributes("Pmin").FirstOrDefault()?.Value.ToDouble();
                result.Pf = uhxWeld.Attributes("Pf").FirstOrDefault()?.Value.ToDouble();
                result.PI = uhxWeld.Attributes("PI").FirstOrDefault()?.Value.ToDouble();
                result.PII = uhxWeld.Attributes("PII").FirstOrDefault()?.Value.ToDouble();
                result.PIII = uhxWeld.Attributes("PIII").FirstOrDefault()?.Value.ToDouble();
                result.PS1 = uhxWeld.Attributes("PS1").FirstOrDefault()?.Value.ToDouble();
                result.PS2 = uhxWeld.Attributes("PS2").FirstOrDefault()?.Value.ToDouble();
                result.P2 = uhxWeld.Attributes("P2").FirstOrDefault()?.Value.ToDouble();
                // A missing time falls back to "0", which parses as a zero span. Text that
                // TimeSpan.Parse cannot read throws FormatException and ends the whole parse.
                result.T1 = TimeSpan.Parse(uhxWeld.Attributes("T1").FirstOrDefault()?.Value ?? "0");
                result.T2 = TimeSpan.Parse(uhxWeld.Attributes("T2").FirstOrDefault()?.Value ?? "0");
                result.T3 = TimeSpan.Parse(uhxWeld.Attributes("T3").FirstOrDefault()?.Value ?? "0");
                result.T4 = TimeSpan.Parse(uhxWeld.Attributes("T4").FirstOrDefault()?.Value ?? "0");
                result.T5 = TimeSpan.Parse(uhxWeld.Attributes("T5").FirstOrDefault()?.Value ?? "0");
                result.T6 = TimeSpan.Parse(uhxWeld.Attributes("T6").FirstOrDefault()?.Value ?? "0");
                result.WeldBeadWidth = uhxWeld.Attributes("WeldBeadWidth").FirstOrDefault()?.Value.ToDouble();
                result.ErrorCode = uhxWeld.Attributes("ErrorCode").FirstOrDefault()?.Value.ToInt();
                // Any code other than 7 sets the error flag, including a missing ErrorCode,
                // because null compared with 7 is unequal.
                result._HasError = result.ErrorCode != 7;
                result.Material = uhxWeld.Attributes("Material").FirstOrDefault()?.Value;
                result.Norm = uhxWeld.Attributes("Norm").FirstOrDefault()?.Value;
                // A missing attribute gives null, which Convert.ToBoolean turns into false. Text
                // other than true or false throws.
                result.CalibrationValidity = Convert.ToBoolean(uhxWeld.Attributes("CalibrationValidity").FirstOrDefault()?.Value);
                result.OutdoorConditions = OutdoorConditions.Parse(uhxWeld.Attributes("OutdoorConditions").FirstOrDefault()?.Value);
                result.Angle = uhxWeld.Attributes("Angle").FirstOrDefault()?.Value.ToDouble();
                result.Location = Location.Parse(uhxWeld.Attributes("Location").FirstOrDefault()?.Value);
                // This is null when Location is null, so the details flag can be true, false or
                // null.
                result._HasDetails = result.Location?.HasValue;
                return result;
            }
        }
    }
}
