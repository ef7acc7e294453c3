/*
 * Splits one semicolon-separated weld record and fills the dynamic result, passed by ref, by fixed
 * field positions, then returns that same object.
 */
using LanvaVo.Services;
using System;
using System.IO.Ports;
using System.Xml.Serialization;

namespace LanvaVo.Device
{
    public partial class BascomDevice : DeviceBase, IXmlSerializable
    {
        #region Obecné funkce
        public partial class ZexnBascomWeldParser
        {
            public static dynamic Parse(string s, ref dynamic result)
            {
                string[] p = s.Split(new []{';'});

                DateTime dateTime = DateTime.Now;

                // The date text is built from fields one to five. If it does not parse, TryParse
                // sets dateTime to DateTime.MinValue rather than keeping Now.
                DateTime.TryParse(p[1] + "-" + p[2] + "-" + p[3] + " " + p[4] + ":" + p[5], out dateTime);

                result.Number = p[0].ToInt();
                result.Date = dateTime;
                result.Operator = p[16];
                result.ConstructionSite = p[15];
                result.DnI = p[10].ToInt();
                result.DnII = p[11].ToInt();
                // For example, DnI 110 and DnII 90 give "110/90", while DnII 0 gives just "110".
                result.Dn = result.DnII != 0 ? $"{result.DnI}/{result.DnII}" : $"{result.DnI}";
                result.WeldingVoltage = p[6].ToDouble();
                result.WeldingCurrent = p[17];
                // Field seven is read as seconds, field eight as minutes.
                result.WeldingTime = new TimeSpan(0, 0, p[7].ToInt());
                result.CoolingTime = new TimeSpan(0, p[8].ToInt(), 0);
                result.WeldFitting = p[9];
                result.EnvironmentTemp = p[12].ToInt();
                result.InputPowerVoltage = p[14].ToInt();
                // Field 13 packs two values: adding 10 marks expired calibration. For example, 18
                // gives ErrorCode 8 with CalibrationValidity false.
                result.ErrorCode = p[13].ToInt() >= 10 ? p[13].ToInt() - 10 : p[13].ToInt();
                // Only code 8 counts as no error.
                result._HasError = result.ErrorCode != 8;
                result.CalibrationValidity = p[13].ToInt() < 10;

                return result;
            }
        }
        #endregion
    }
}
