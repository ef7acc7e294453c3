/*
 * Brand and model of a device, with a model-to-text list for selection; change notification lets
 * bound views follow edits.
 */
using System.Collections.Generic;
using LanvaVo.Device.Parameters;

namespace LanvaVo.Device
{
    public interface IDeviceType : System.ComponentModel.INotifyPropertyChanged
    {
        DeviceBrand DeviceBrand { get; set; }
        DeviceModel DeviceModel { get; set; }
        IDictionary<DeviceModel, string> DeviceModelList { get; set; }
    }
}
