namespace LanvaVo.Device.Parameters
{
    /// <summary>
    /// How the operator or construction site is chosen on the device; NONE is 0.
    /// </summary>
    public enum Selection
    {
        NONE = 0,
        LIST = 1,
        BADGE = 2
    }
}
