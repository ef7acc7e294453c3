/*
 * Builds the relative path of a welds report template (.rdlc) from the device brand, model and
 * firmware version, and finds which languages have templates next to it. Paths use the current
 * branding name plus a two-letter language code. The culture list scans the folder of the
 * current-language path and reads the code from each matching file name. A separate class holds a
 * report's header values and section switches.
 */
using LanvaVo.Device.Parameters;
using LanvaVo.Properties;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace LanvaVo.Reports
{
    public static class ReportsFactory
    {
        public static List<CultureInfo> GetAvalilableReportCultures(DeviceBrand deviceBrand, DeviceModel deviceModel, Version version)
        {
            List<CultureInfo> retVal = new List<CultureInfo>();
            try
            {
                // The folder comes from the path for the saved language setting. A missing folder
                // or an invalid culture code ends the scan in the empty catch, and the cultures
                // found so far are returned.
                string[] weldsReportFiles = Directory.GetFiles(Path.GetDirectoryName(GetWeldsReportPath(deviceBrand, deviceModel, version)));

                // The branding name goes into the pattern without escaping. The group takes the
                // two characters after the underscore, so "Brand_pl.rdlc" gives "pl".
                Regex Expression = new Regex(@"^.*" + Branding.Current.BrandInfo.Name + @"_(?<language>.{2}).rdlc", RegexOptions.IgnoreCase);

                foreach (string file in weldsReportFiles)
                {
                    MatchCollection matches = Expression.Matches(file);
                    if (matches.Count > 0)
                    {
                        retVal.Add(new CultureInfo(matches[0].Groups["language"].Value));
                    }
                }

            }
            catch { }

            return retVal;
        }

        public static string GetWeldsReportPath(DeviceBrand deviceBrand, DeviceModel deviceModel, Version version)
        {
            // Keeps only the first two characters of the saved language, so "en-US" becomes "en".
            // A setting shorter than two characters throws.
            return GetWeldsReportPath(
                deviceBrand,
                deviceModel,
                version,
                Settings.Default.Language.Substring(0, 2));
        }

        public static string GetWeldsReportPath(DeviceBrand deviceBrand, DeviceModel deviceModel, Version version, string language)
        {
            string path = $"Reports/{deviceBrand}/{Branding.Current.BrandInfo.Name}_{language}.rdlc";

            // BASCOM models starting with BASCOM_ZE use BASCOM_ZEEN, and those starting with
            // BASCOM_UH or BASCOM_ZH use BASCOM_UHEN. Other models keep the brand folder.
            if (deviceBrand == DeviceBrand.BASCOM)
                if (deviceModel.ToString().StartsWith("BASCOM_ZE"))
                    path = $"Reports/BASCOM_ZEEN/{Branding.Current.BrandInfo.Name}_{language}.rdlc";
                else if (deviceModel.ToString().StartsWith("BASCOM_UH") || deviceModel.ToString().StartsWith("BASCOM_ZH"))
                    path = $"Reports/BASCOM_UHEN/{Branding.Current.BrandInfo.Name}_{language}.rdlc";
            // Both bounds are inclusive, so 2.1.0 uses the versioned subfolder and 2.2.6 does not.
            if (deviceBrand == DeviceBrand.ZEXN4000 && version >= new System.Version("2.0.0") && version <= new System.Version("2.2.5"))
                path = $"Reports/{deviceBrand}/2.0.0-2.2.5/{Branding.Current.BrandInfo.Name}_{language}.rdlc";



            return path;
        }
    }

    public class WeldsRaportHeaderData
    {
        public string WlascicielLinia1 { get; set; }
        public string WlascicielLinia2 { get; set; }
        public string WlascicielAdres { get; set; }
        public string NumerUrzadzenia { get; set; }
        public string NumerRaportu { get; set; }
        public string NazwaUrzadzenia { get; set; }
        public string Numerfabryczny { get; set; }
        public DateTime RokProdukcjiUrzadzenia { get; set; }
        public DateTime TerminKalibracji { get; set; }
        
        public bool UseAligner { get; set; }
        public bool UseCalibration { get; set; }
        /// <summary>
        /// Cooling is the only switch that starts on; the others start off.
        /// </summary>
        public bool UseCooling { get; set; } = true;
        public bool UseCzasStudzenia { get; set; }
        public bool UseLocalization { get; set; }
        public bool UsePowerSource { get; set; }
        public bool UseScrape { get; set; }
        public bool UseMetodaKonfiguracji { get; set; }
        public bool UseNotes { get; set; }
        public bool UseTraceability { get; set; }
        public bool UseWeatherCondition { get; set; }
    }
}
