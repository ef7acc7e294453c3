/*
 * Formats the electrofusion fields of one weld record as report cell text, reading mostly from
 * Zgrzew, with Info choosing whether scraping is shown and Language used for localized values.
 */
using System;

namespace LanvaVo.Reports
{
    public partial class WeldsReportRowData
    {
        /// <summary>
        /// Empty when scraping is not tracked; otherwise only PipeScraped true gives "+", so both
        /// null and false show "-".
        /// </summary>
        public string Oczyszczenie { get { return Info.UseScrape ? (Zgrzew.PipeScraped == true ? "+" : "-") : ""; } }
        public string CzasGrzania { get { return $"{Zgrzew.WeldingTime.TotalSeconds}"; } }
        /// <summary>
        /// An empty CoolingTime shows as an empty cell; minutes are truncated, so 150 seconds shows
        /// as 2.
        /// </summary>
        public string CzasStudzenia { get { return Zgrzew.CoolingTime == null ? "" : $"{(int)((TimeSpan)Zgrzew.CoolingTime).TotalMinutes}"; } }
        public string NapiecieZgrzewania { get { return $"{Zgrzew.WeldingVoltage:F1}"; } }
        /// <summary>
        /// F0 rounds to a whole number, so 1.6 amps shows as 2.
        /// </summary>
        public string PradZgrzewania { get { return $"{Zgrzew.WeldingCurrent:F0}"; } }
        public string NapiecieSieci { get { return $"{Zgrzew.InputPowerVoltage:F0}"; } }
        /// <summary>
        /// Keeps only the first character of the power source's text form.
        /// </summary>
        public string Zasilanie { get { return $"{Zgrzew.InputPowerSource}".Substring(0, 1); } }
        public string Ksztaltka { get { return $"{Zgrzew.WeldFitting.ToString(Language)}"; } }
        public string Producent { get { return Zgrzew.WeldFittingManufacturer; } }
        public string Rezystancja { get { return $"{Zgrzew.WeldFittingResistance:F1}"; } }
        public string Wprowadzanie { get { return Zgrzew.SetupMethod; } }
        /// <summary>
        /// Null codes give an empty cell.
        /// </summary>
        public string TraceabilityInfo { get { return Zgrzew.TraceabilityCodes == null ? "" : Zgrzew.TraceabilityCodes.ToString(Language); } }
        public string TypElementu { get { return Zgrzew.ElementType; } }
    }
}
