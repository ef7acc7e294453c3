/*
 * Process time slots T1 to T5 stored as bytes, with NONE as zero.
 */
namespace LanvaVo.Device.Parameters
{
    public enum ProcessTimeType : byte
    {
        NONE = 0,
        T1 = 1,
        T2 = 2,
        T3 = 3,
        T4 = 4,
        T5 = 5
    }
}
