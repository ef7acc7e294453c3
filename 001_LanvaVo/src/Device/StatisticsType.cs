/*
 * Kinds of recorded statistics: voltages, current, two temperatures and power-on.
 */
namespace LanvaVo.Device
{
    public enum StatisticsType
    {
        InputVoltage,
        OutputVoltage,
        OutputCurrent,
        TempTransformer,
        TempOutside,
        PowerOn
    }
}
