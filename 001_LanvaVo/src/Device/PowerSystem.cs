/*
 * Supply voltage system; V230 is the default value zero.
 */
namespace LanvaVo.Device
{
    public enum PowerSystem
    {
        V230,
        V110
    }
}
