/*
 * A construction site entry identified by a code with a display name.
 */
namespace LanvaVo.Device.Parameters
{
    public interface IConstructionSite
    {
        string Code { get; set; }
        string Name { get; set; }
    }
}
