namespace LanvaVo.Device
{
    /// <summary>
    /// Each correction value is paired with its own queue value.
    /// </summary>
    public interface IPowerCorrections
    {
        /// <summary>
        /// PObiera i ustawia wartość, o którą ma zostać skorygowane zmierzone napięcie.
        /// </summary>
        double VoltageCorrection { get; set; }

        /// <summary>
        /// Pobiera i ustawia wartość kolejki napięcia (odpowiednik stref).
        /// </summary>
        int VoltageCorrectionQueue { get; set; }

        /// <summary>
        /// Pobiera i ustawia wartość, o którą ma zostać skorygowane zmierzone natężenie prądu.
        /// </summary>
        double CurrentCorrection { get; set; }

        /// <summary>
        /// Pobiera i ustawia wartość kolejki natężenia (odpowiednik stref).
        /// </summary>
        int CurrentCorrectionQueue { get; set; }
    }
}
