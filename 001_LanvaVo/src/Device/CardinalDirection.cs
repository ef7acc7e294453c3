/*
 * Compass directions stored as signed bytes; opposite directions are negatives of each other, and
 * None is zero.
 */
namespace LanvaVo.Device
{
    public enum CardinalDirection : sbyte
    {
        None = 0,
        North = 1,
        East = 2,
        South = -1,
        West = -2
    }
}
