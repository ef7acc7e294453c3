
/*
 * Turns a weld's calibration flag, bead width, location and description into values for one report
 * row, plus flags that tell the report whether to print location and note.
 */
namespace LanvaVo.Reports
{
    public partial class WeldsReportRowData
    {
        public string Kalibracja
        {
            get
            {
                // Valid calibration prints "+", anything else "-".
                return Zgrzew.CalibrationValidity ? "+" : "-";
            }
        }
        public double B => Zgrzew.WeldBeadWidth;
        public string MapaBitmap { get; set; }
        public string Lokalizacja => Zgrzew.Location.ToString();
        public string SzerokoscGeo => Zgrzew.Location.Latitude.ToString();
        public string DlugoscGeo => Zgrzew.Location.Longitude.ToString();
        public string WysokoscGeo => Zgrzew.Location.Altitude.ToString();
        public bool PrintLocalization => (Zgrzew.Location != null && Zgrzew.Location.HasValue);
        /// <summary>
        /// A null description becomes "", so PrintNote is false for both null and empty.
        /// </summary>
        public string Uwagi => Zgrzew.WeldDescription ?? "";
        public bool PrintNote => !string.IsNullOrEmpty(Uwagi);
    }
}
