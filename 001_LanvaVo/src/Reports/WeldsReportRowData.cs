/*
 * Turns a dynamic weld record and a dynamic info object into display strings for one weld report
 * row. The date is formatted once, when the row is built. The other columns read the weld again
 * each time they are accessed.
 */
using System;

namespace LanvaVo.Reports
{
    public partial class WeldsReportRowData
    {
        string Language;
        dynamic Zgrzew;
        dynamic Info;
        public WeldsReportRowData(dynamic info, dynamic zgrzew, string language = null)
        {
            Zgrzew = zgrzew;
            Language = language;
            Info = info;
            // Data is fixed here as the short date and short time on two lines, so later changes
            // to Zgrzew.Date do not show in it.
            Data = string.Format("{0}\n{1}", Zgrzew.Date.ToShortDateString(), Zgrzew.Date.ToShortTimeString());
        }

        public string Numer
        {
            get
            {
                return string.Format("{0}", Zgrzew.Number);
            }
        }

        public string Data { get; set; }
        public string Dn
        {
            get
            {
                // Dn turns each "/" into a CRLF pair, while E and SDR below use a lone '\r'; for
                // example "110/160" becomes "110\r\n160".
                return Zgrzew.Dn.ToString().Replace(@"/", "\r\n");
            }

        }
        public string E
        {
            get
            {
                return Zgrzew.En.ToString().Replace('/', '\r');
            }

        }
        public string SDR
        {
            get
            {
                return Zgrzew.SDR.ToString().Replace('/', '\r');
            }

        }
        public string Centrator
        {
            get
            {
                // The column stays blank when the info object disables the aligner; otherwise "+"
                // marks a weld whose AlignerUsed equals true.
                if(!Info.UseAligner)return "";
                return Zgrzew.AlignerUsed == true ?  "+" :  "-"; 
            }

        }
}
}
