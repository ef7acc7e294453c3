/*
 * Holds data types for the ZEXNv4 device code: plain records for supply power, statistics and
 * barcode data, a firmware version holder, and wrappers that render values as text.
 * FittingTypeText and ErrorCodes implement ILanguageString. FittingTypeText looks up a localized
 * fitting name by numeric enum value. ErrorCodes reduces a weld's error list to a last error
 * stage, a compact display string and a service log. Infotext joins two description lines. The
 * types share no state.
 */
using System.Collections.Generic;
using LanvaVo.Tools.Parsers;
using System.Linq;
using System;
using System.Windows;
using LanvaVo.Tools;
using System.Dynamic;
using Microsoft.Practices.ServiceLocation;
using LanvaVo.Services;
using LanvaVo.Resources;

namespace LanvaVo.Device.ZEXNv4
{
    internal class MainPower
    {
        public PowerSystem System;
        public MinMax<ushort> Voltage;
        public MinMax<byte> Frequency;
    }
    #region Wersja oprogramowania
    public class EmbeddedVersion
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Patch { get; set; }
        public int Build { get; set; }

        public EmbeddedVersion() { }

        /// <summary>
        /// Maps System.Version fields: Build becomes Patch and Revision becomes Build. An unset
        /// Revision is -1 and becomes 0, so Version(1,2,3) gives 1.2.3.0.
        /// </summary>
        public EmbeddedVersion(Version v)
        {
            Major = v.Major;
            Minor = v.Minor;
            Patch = v.Build;
            Build = v.Revision == -1 ? 0 : v.Revision;
        }
    }
    #endregion Wersja oprogramowania

    #region Kształtka
    public class FittingTypeText : ILanguageString
    {
        readonly FittingType _value;

        #region Przejściowe
        /// <summary>
        /// Unwrapping to the enum is implicit, while wrapping needs an explicit cast, as the parser
        /// does.
        /// </summary>
        public static implicit operator FittingType(FittingTypeText rk)
        {
            return rk._value;
        }

        public static explicit operator FittingTypeText(FittingType value)
        {
            return new FittingTypeText(value);
        }
        #endregion

        public FittingTypeText(FittingType val)
        {
            _value = val;
        }

        public override string ToString()
        {
            // The resource key is built from the enum's integer value, so a fitting value of 3
            // reads "Ksztaltka_3". A missing key yields an empty string.
            return Lang.ResourceManager.GetString($"Ksztaltka_{(int)_value}") ?? "";
        }

        public string ToString(string language)
        {
            // A null language uses the resource manager's current UI culture. Unlike the
            // parameterless overload, a missing key returns null here rather than "".
            return Lang.ResourceManager.GetString($"Ksztaltka_{(int)_value}", language != null ? new System.Globalization.CultureInfo(language) : null);
        }
    }
    #endregion Kształtka
  
    #region Pomiary
    internal class StatisticsValue
    {
        public UInt32 Count;
        public DateTime FirstTimePoint;
        public DateTime LastTimePoint;
    }


    #endregion Pomiary

    public class BarcodeCodeData
    {
        public string Code;
        public AccessoryType Accessory;
        public EnergyCorrection Correction;
        public Cycle WorkCycle;
        public ControlMode Mode;
        public string Manufacturer;
        public string ManufacturerCode;
        public int CoolingTime;
        public int HeatingTime;
        public int DimensionI;
        public int DimensionII;
        public double OutputVoltage;
        public double FittingResistance;
        public TimeCorrection HeatingTimeCorrection;
        public int ResistanceDeviation;
    }

    #region Kody błędów
    public class ErrorCodes : ILanguageString
    {
        List<WeldError> _errors;

        public ErrorCodes(List<WeldError> errors = null)
        {            
            _errors = errors;
        }

        /// <summary>
        /// Returns the Stage of the last ERROR-level entry. It returns 0 when the list is null,
        /// empty or holds only other levels, so 0 also results if that last stage is itself 0.
        /// </summary>
        public int GetLastError()
        {
            int errStg = 0;

            if (_errors != null && _errors.Any())
            {
                if (_errors.Count(e => e.Level == ErrorLevel.ERROR) > 0)
                {
                    errStg = (int)_errors.Last(e => e.Level == ErrorLevel.ERROR).Stage;
                }
            }
            return errStg;
        }

        public override string ToString()
        {
            // "+" stands for no errors. Otherwise each ERROR entry becomes "stage|error" joined by
            // ", ", and the final separator is cut off. For example, stage 2 code 5 and stage 3
            // code 1 give "2|5, 3|1".
            string s = "+";

            if (_errors != null && _errors.Any())
            {
                if (_errors.Count(e => e.Level == ErrorLevel.ERROR) > 0)
                {
                    s = string.Empty;

                    foreach (WeldError we in _errors.FindAll(e => e.Level == ErrorLevel.ERROR))
                    {
                        s += $"{(int)we.Stage}|{(int)we.Error}, ";
                    }
                    s = s.Substring(0, s.Length - 2);
                }
            }
            return s;
        }

        /// <summary>
        /// The language is ignored because the output is numeric codes only.
        /// </summary>
        public string ToString(string language)
        {
            return ToString();
        }

        /// <summary>
        /// Unlike ToString, every level is included, one "Level|stage|error" line per entry, and
        /// the trailing newline is removed. Null means there are no entries.
        /// </summary>
        public string GetServiceLog()
        {
            if (_errors != null && _errors.Any())
            {
                string serviceLog = string.Empty;
                foreach (WeldError we in _errors)
                    serviceLog += $"{we.Level}|{(int)we.Stage}|{(int)we.Error}\n";

                serviceLog = serviceLog.Substring(0, serviceLog.Length - 1);
                return serviceLog;
            }
            return null;
        }
    }
    #endregion Kody błędów

    #region Info
    public class Infotext
    {
        public string Line1;
        public string Line2;
        public override string ToString()
        {
            // A newline is inserted only when both lines have text. Otherwise the remaining line,
            // or an empty string, is returned.
            string nextLine = string.IsNullOrEmpty(Line1) || string.IsNullOrEmpty(Line2) ? "" : "\n";
            return Line1 + nextLine + Line2;
        }
    }
    #endregion Info
}
