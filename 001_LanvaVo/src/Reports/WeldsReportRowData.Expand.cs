/*
 * Turns a weld's outdoor conditions and error code into short strings for an inspection report
 * row. Weather flags and protection flags each become comma-separated codes, Pogoda_Ochrona stacks
 * the two on separate lines, and Ocena reports the error text or else the error code.
 */
namespace LanvaVo.Reports
{
    /// <summary>
    /// Klasa pojedynczego zgrzewu do raportu inspekcji
    /// </summary>
    public partial class WeldsReportRowData
    {
        public string Pogoda
        {
            get
            {
                // Each set flag appends its code and a comma, so Slonce and Wiatr give "1,3,"
                // before trimming.
                string pogoda = "";
                if (Zgrzew.OutdoorConditions.Unsupported)
                    pogoda += "n,";
                if (Zgrzew.OutdoorConditions.Slonce)
                    pogoda += "1,";
                if (Zgrzew.OutdoorConditions.SniegDeszcz)
                    pogoda += "2,";
                if (Zgrzew.OutdoorConditions.Wiatr)
                    pogoda += "3,";

                // Drops the trailing comma, turning "1,3," into "1,3"; with no flags set the
                // result is empty.
                if (pogoda.Length > 0)
                    return pogoda.Remove(pogoda.Length - 1);
                else
                    return "";
            }
        }

        public string Ochrona
        {
            get
            {
                string ochrona = "";
                if (Zgrzew.OutdoorConditions.Parasol)
                    ochrona += "4,";
                if (Zgrzew.OutdoorConditions.Namiot)
                    ochrona += "5,";
                if (Zgrzew.OutdoorConditions.Ogrzewanie)
                    ochrona += "6,";

                if (ochrona.Length > 0)
                    return ochrona.Remove(ochrona.Length - 1);
                else
                    return "";
            }
        }

        public string Pogoda_Ochrona
        {
            get
            {
                // With no flags set at all, this yields just "\n".
                return Pogoda + "\n" + Ochrona;
            }
        }

        public string Ocena
        {
            get
            {
                // An empty but non-null text is still used instead of the numeric code.
                if (Zgrzew.ErrorCodeText != null)
                    return string.Format("{0}", Zgrzew.ErrorCodeText);
                else
                    return string.Format("{0}", Zgrzew.ErrorCode);
            }
        }
    }
}
