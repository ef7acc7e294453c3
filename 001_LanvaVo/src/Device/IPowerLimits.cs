namespace LanvaVo.Device
{
    /// <summary>
    /// Byte limits cover 0–255. Each minimum is expected not to exceed its maximum.
    /// </summary>
    public interface IPowerLimits
    {
        /// <summary>
        /// Pobiera minimalne napięcie pracy zgrzewarki.
        /// </summary>
        byte MinVoltage { get; set; }

        /// <summary>
        /// Pobiera maksymalne napięcie pracy zgrzewarki.
        /// </summary>
        byte MaxVoltage { get; set; }

        /// <summary>
        /// Pobiera minimalne natężenie pracy zgrzewarki.
        /// </summary>
        byte MinCurrent { get; set; }

        /// <summary>
        /// Pobiera maksymalne natężenie pracy zgrzewarki.
        /// </summary>
        byte MaxCurrent { get; set; }
    }
}
