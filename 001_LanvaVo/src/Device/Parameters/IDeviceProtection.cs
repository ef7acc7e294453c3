namespace LanvaVo.Device.Parameters
{
    /// <summary>
    /// Ochrona pamięci zgrzewarki za pomocą kodu PIN.
    /// </summary>
    public interface IDeviceProtection
    {
        bool CanConfigure { get; set; }
        bool PinCodeOption { get; set; }
        bool PinCodeOnOff { get; set; }
        /// <summary>
        /// Meaningful only when the PIN option is available and switched on.
        /// </summary>
        string PinCode { get; set; }
    }
}
