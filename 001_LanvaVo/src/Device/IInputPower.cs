/*
 * Input supply side: combines measured values, corrections and the filter with the power system
 * type and allowed voltage and frequency ranges.
 */
using LanvaVo.Device.Parameters;

namespace LanvaVo.Device
{
    public interface IInputPower : IPowerSupply, IPowerCorrections, IPowerFilter
    {
        PowerSystem? System { get; set; }

        bool? SelectSupplyType { get; set; }

        MinMax<ushort> VoltageRange { get; set; }

        MinMax<byte> FrequencyRange { get; set; }
    }
}
