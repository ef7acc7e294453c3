/*
 * Holds one weld report row as settable properties, part of the partial WeldsReportRowData class.
 */
namespace LanvaVo.Reports
{
    public partial class WeldsReportRowData
    {

        public long Id { get; set; }


        public string Time { get; set; }


        public string Parameters { get; set; }


        public string DeviceId { get; set; }


        public string Wct { get; set; }


        public string  DiodeId { get; set; }


        public string Energy { get; set; }


        public string  Power { get; set; }


        /// <summary>
        /// These nullable ints stay null when a row leaves them unset.
        /// </summary>
        public int? CurrentPhysicalTime { get; set; }


        public int? InputEnergy { get; set; }


        public int? PwmMode { get; set; }


        /// <summary>
        /// Auto-properties store the assigned array reference itself; no copy is made.
        /// </summary>
        public byte[] UID { get; set; }


        public byte[] UIDKey { get; set; }


        public int? Result { get; set; }

    }
}
