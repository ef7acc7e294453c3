namespace LanvaVo.Device
{
    /// <summary>
    /// Akumulator, używany zawsze gdy zgrzewanie przeprowadzane 
    /// jest w miejscach nieposiadających dostepu sieci A/C. 
    /// Służy do zasilania wyłącznie zgrzewarki, 
    /// nie stanowi zasilania siłownika hydraulicznego.
    /// Pobiera i ustawia reakcję urządzenia w przypadku rozładowania akumulatora.
    /// </summary>
    public interface IBattery
    {
        /// <summary>
        /// Voltage fields are nullable and stay null when no battery reading exists.
        /// </summary>
        bool Mounted { get; set; }
        bool CanConfigure { get; set; }
        double? Voltage { get; set; }
        double? VoltageCorrection { get; set; }
        int VoltageCorrectionQueue { get; set; }
    }
}
