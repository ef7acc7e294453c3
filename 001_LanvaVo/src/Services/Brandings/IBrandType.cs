using LanvaVo.Device.Parameters;
using LanvaVo.Services.Brandings.DevicesAccess;

namespace LanvaVo.Services.Brandings
{
    /// <summary>
    /// A reseller brand: its details and settings, the device brands it knows and the access it
    /// grants to each device model.
    /// </summary>
    public interface IBrandType
    {
        BrandCommonInformation BrandInfo { get; }
        BrandCommonSettings BrandSettings { get; }
        bool IsKnownDevice(DeviceBrand deviceBrand);
        IDeviceAccessManager DeviceAcces();
    }
}
