/*
 * Exposes the weld's later phase times and pressures as report-ready values, read from Zgrzew on
 * every access.
 */
using System;

namespace LanvaVo.Reports
{
    public partial class WeldsReportRowData
    {
        /// <summary>
        /// Gives T4 as a plain count of seconds in current-culture number format, e.g. "90.5",
        /// while T5 and T6 use colon-separated clock text.
        /// </summary>
        public string CzasT4 => $"{Zgrzew.T4.TotalSeconds}";
        public string CzasT5 => $"{Zgrzew.T5:h\\:mm\\:ss}";
        public string CzasT6 => $"{Zgrzew.T6:h\\:mm\\:ss}";
        /// <summary>
        /// Rounds to one decimal, with midpoints going to the even digit by default.
        /// </summary>
        public double Pmin => Math.Round(Zgrzew.Pmin, 1);
        public double Pf => Math.Round(Zgrzew.Pf, 1);
        public double PI => Math.Round(Zgrzew.PI, 1);
        public double PII => Math.Round(Zgrzew.PII, 1);
        public double PIII => Math.Round(Zgrzew.PIII, 1);
        public double PS1 => Math.Round(Zgrzew.PS1, 1);
        public double PS2 => Math.Round(Zgrzew.PS2, 1);
    }
}
