using System;
using System.Collections.Generic;

using LanvaVo.Device.Parameters;

namespace LanvaVo.Services.Brandings.DevicesAccess
{
    /// <summary>
    /// What a brand allows for each device model (connect, open welds).
    /// </summary>
    public interface IDeviceAccessManager
    {
        DeviceAccessSettings GetSettings(DeviceModel deviceModel);
        void Configure(IEnumerable<DeviceModel> deviceModels, Action<DeviceAccessSettings> config);
        void ConfigureAllDevices(Action<DeviceAccessSettings> config);
    }
}
