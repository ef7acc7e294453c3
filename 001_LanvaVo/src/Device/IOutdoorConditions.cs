namespace LanvaVo.Device
{
    /// <summary>
    /// Each flag records one weather or shelter condition for a weld record. Flags are independent,
    /// so several can be set at once.
    /// </summary>
    public interface IOutdoorConditions
    {
        /// <summary>
        /// Slonce (świeci, popiół, sadza).
        /// </summary>
        bool Slonce { get; set; }
        /// <summary>
        /// Śnieg, deszcz (parowanie).
        /// </summary>
        bool SniegDeszcz { get; set; }
        /// <summary>
        /// Parasol ochronny.
        /// </summary>
        bool Parasol { get; set; }
        /// <summary>
        /// Namiot (bez zabezpieczenia dolu).
        /// </summary>
        bool Namiot { get; set; }
        /// <summary>
        /// Ogrzewanie namiotu.
        /// </summary>
        bool Ogrzewanie { get; set; }
        /// <summary>
        /// Nieobsługiwany warunek.
        /// </summary>
        bool Unsupported { get; set; }
    }
}
