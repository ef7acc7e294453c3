namespace LanvaVo.Device
{
    /// <summary>
    /// Frequency, resistance and power are nullable because not every source reports them.
    /// </summary>
    public interface IPowerSupply
    {
        /// <summary>
        /// Pobiera wartość napięcia.
        /// </summary>
        double Voltage { get; set; }

        /// <summary>
        /// Pobiera wartość natężenia prądu.
        /// </summary>
        double Current { get; set; }

        double? Frequency { get; set; }

        double? Resistance { get; set; }

        double? Power { get; set; }
    }
}
