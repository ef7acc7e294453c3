/*
 * Copies a weld record's attributes onto a caller-supplied dynamic object: whole numbers,
 * decimals, text, a date read through the given parser, two durations and a flag, then derives an
 * error flag from the error code. Members are bound at run time, so the object passed in must
 * already accept these member assignments.
 */
using System.Windows;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Linq;
using System.Xml.Linq;
using LanvaVo.Tools;
using LanvaVo.Tools.Parsers;
using System;
using Microsoft.Practices.Unity;
using Prism.Unity;
using LanvaVo.Services;
using Device = LanvaVo.Device.BascomDevice;

namespace LanvaVo.Device
{
    public partial class BascomDevice : DeviceBase, IXmlSerializable
    {
        public partial class ZexnBascomWeldParser
        {
            /// <summary>
            ///     Parses the XML weld element with the specified date time parser.
            /// </summary>
            /// <param name="uhxWeld">The weld.</param>
            /// <param name="dateTimeParser">The date time parser.</param>
            public static object Parse(UhxWeld uhxWeld, IDateTimeParser dateTimeParser, ref dynamic result)
            {
                // Each read uses the null-conditional operator, so a missing attribute stops the
                // chain before any conversion runs.
                result.Number = uhxWeld.Attributes("Number").FirstOrDefault()?.Value.ToInt();
                result.Date = dateTimeParser.ParseDateTime(uhxWeld.Attributes("Date").FirstOrDefault()?.Value);
                result.Operator = uhxWeld.Attributes("Operator").FirstOrDefault()?.Value;
                result.ConstructionSite = uhxWeld.Attributes("ConstructionSite").FirstOrDefault()?.Value;
                result.DnI = uhxWeld.Attributes("DnI").FirstOrDefault()?.Value.ToDouble();
                result.DnII = uhxWeld.Attributes("DnII").FirstOrDefault()?.Value.ToDouble();
                result.Dn = uhxWeld.Attributes("Dn").FirstOrDefault()?.Value;
                result.EnvironmentTemp = uhxWeld.Attributes("EnvironmentTemp").FirstOrDefault()?.Value.ToInt();
                result.InputPowerVoltage = uhxWeld.Attributes("InputPowerVoltage").FirstOrDefault()?.Value.ToInt();
                result.WeldingVoltage = uhxWeld.Attribute("WeldingVoltage")?.Value.ToDouble();
                result.WeldingCurrent = uhxWeld.Attribute("WeldingCurrent")?.Value.ToDouble();
                // A missing duration falls back to the string "0", which TimeSpan.Parse reads as a
                // zero-length span instead of failing on null.
                result.WeldingTime = TimeSpan.Parse(uhxWeld.Attribute("WeldingTime")?.Value ?? "0");
                result.CoolingTime = TimeSpan.Parse(uhxWeld.Attribute("CoolingTime")?.Value ?? "0");
                result.WeldFitting = uhxWeld.Attribute("WeldFitting")?.Value;
                result.CalibrationValidity = Convert.ToBoolean(uhxWeld.Attribute("CalibrationValidity")?.Value);
                result.ErrorCode = uhxWeld.Attributes("ErrorCode").FirstOrDefault()?.Value.ToInt();
                // ErrorCode must be assigned first, because this flag is derived from it: any code
                // other than 8 marks the weld as having an error.
                result._HasError = result.ErrorCode != 8;

                // The same object that was filled in is returned, so callers can use either the
                // ref argument or the return value.
                return result;
            }
        }
    }
}
