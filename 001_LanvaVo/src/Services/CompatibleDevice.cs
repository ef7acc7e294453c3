/*
 * Plain record that pairs a device brand with model and version pattern strings.
 */
using LanvaVo.Device.Parameters;

namespace LanvaVo.Services
{
    public class CompatibleDevice
    {
        public DeviceBrand DeviceBrand { get; set; }
        public string DeviceModelPattern { get; set; }
        public string VersionPattern { get; set; }
    }
}
