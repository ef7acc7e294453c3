namespace LanvaVo.Services
{
    /// <summary>
    /// Protocols probed in turn when connecting.
    /// </summary>
    public enum ProtocolType
    {
        Unknown,
        Eth,
        Rpbf,
        Atbs,
        ZModem
    }

    /// <summary>
    /// Serial speed asked of the device; the value is sent as one byte.
    /// </summary>
    public enum SpeedType : byte
    {
        Slow = 0,
        Fast = 1
    }
}
