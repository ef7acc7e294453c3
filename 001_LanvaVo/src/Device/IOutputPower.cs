namespace LanvaVo.Device
{
    /// <summary>
    /// Output side of the welder. It adds no members to supply and corrections.
    /// </summary>
    public interface IOutputPower : IPowerSupply, IPowerCorrections
    {
    }
}
