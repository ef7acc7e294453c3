namespace LanvaVo.Device
{
    /// <summary>
    /// Output side of the welder. Devices use the one object also as its limits, settings and change speed.
    /// </summary>
    public interface IOutputPower : IPowerSupply, IPowerCorrections, IPowerLimits, IPowerSettings, IVoltageChangeSpeed
    {
    }
}
