/*
 * Exposes the weld record's welder, material, norm, operator, site, temperatures, angle and phase
 * times as report-ready values, joining some into multi-line cell text.
 */
namespace LanvaVo.Reports
{
    public partial class WeldsReportRowData
    {
        public string Zgrzewarka => Zgrzew.WelderName ?? "";
        public string Material => Zgrzew.Material ?? "";
        public string Norma => Zgrzew.Norm ?? "";
        /// <summary>
        /// The newline makes the pair print as two lines in one cell.
        /// </summary>
        public string Material_Norma => Material + "\n" + Norma;
        public string Zgrzewarka_Material_Norma => Zgrzewarka + " / " + Material + "\n" + Norma;
        public string Operator => Zgrzew.Operator;
        public string Budowa => Zgrzew.ConstructionSite;
        public string Operator_Budowa => Operator + "\n" + Budowa;
        public double TempOtoczenia => Zgrzew.EnvironmentTemp;
        public double TempPlytyZadana => Zgrzew.HotplateReqTemp;
        public double TempPlytyMax => Zgrzew.HotplateMaxTemp;
        public double TempPlytyMin => Zgrzew.HotplateMinTemp;
        public double Kat => Zgrzew.Angle;
        public string CzasT1
        {
            get
            {
                // Minutes come from TotalMinutes, so spans over an hour don't wrap: 1 h 15 min 5 s
                // gives "75:05".
                return string.Format("{0:00}:{1:00}", (int)Zgrzew.T1.TotalMinutes, Zgrzew.T1.Seconds);
            }
        }
        public string CzasT2
        {
            get
            {
                return string.Format("{0:00}:{1:00}", (int)Zgrzew.T2.TotalMinutes, Zgrzew.T2.Seconds);
            }
        }
        public string CzasT3
        {
            get
            {
                // Unlike T1 and T2, this is plain total seconds, fraction included, so 12.5 s
                // gives "12.5" in the current culture's number format.
                return string.Format("{0}", Zgrzew.T3.TotalSeconds);
            }
        }

    }
}
