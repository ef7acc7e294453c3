/*
 * Exposes a single on/off cooling flag of the device.
 */
namespace LanvaVo.Device
{
    public interface ICooling
    {
        bool Cooling { get; set; }
    }
}
