namespace LanvaVo.Device
{
    /// <summary>
    /// Informacja o montażu zaworu odpływu,
    /// mechanicznego lub manualnego.
    /// </summary>
    public interface IManualDrainValve
    {
        /// <summary>
        /// Pobiera lub ustawia wartość informującą o kompatybilności z zaworem odpływu.
        /// </summary>
        bool Installed { get; set; }
    }
}
