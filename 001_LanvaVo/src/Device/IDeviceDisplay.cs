namespace LanvaVo.Device
{
    /// <summary>
    /// A byte, so brightness is limited to 0–255.
    /// </summary>
    public interface IDeviceDisplay
    {
        /// <summary>
        /// Wartość jasności sterowana przyciskami + i - na ekranie.
        /// </summary>
        byte Brightness { get; set; }
    }
}
