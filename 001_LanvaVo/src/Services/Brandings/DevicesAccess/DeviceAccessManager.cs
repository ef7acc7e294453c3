/*
 * Keeps per-model access flags (open welds, can connect) in a dictionary keyed by DeviceModel.
 * Configure creates an entry on first use and hands it to a caller-supplied action, so repeated
 * calls for one model edit the same object. A read for a model that was never configured returns a
 * fresh object tagged NONE with both flags false.
 */
using System;
using System.Collections.Generic;

using LanvaVo.Device.Parameters;

namespace LanvaVo.Services.Brandings.DevicesAccess
{
    public class DeviceAccessSettings
    {
        public DeviceModel Device { get; }
        public bool OpenWelds { get; set; }
        public bool CanConnect { get; set; }

        public DeviceAccessSettings(DeviceModel deviceModel)
        {
            Device = deviceModel;
        }
    }

    public class StandardDeviceAccessManager : IDeviceAccessManager
    {
        private Dictionary<DeviceModel, DeviceAccessSettings> _settings;

        public StandardDeviceAccessManager()
        {
            _settings = new Dictionary<DeviceModel, DeviceAccessSettings>();
        }

        public DeviceAccessSettings GetSettings(DeviceModel deviceModel)
        {
            if (!_settings.TryGetValue(deviceModel, out DeviceAccessSettings settings))
            {
                // The fallback object is not stored, so any change made to it is lost and the next
                // read returns a new one.
                return new DeviceAccessSettings(DeviceModel.NONE);
            }
            return settings;
        } 

        public void Configure(DeviceModel deviceModel, Action<DeviceAccessSettings> config)
        {
            if(!_settings.TryGetValue(deviceModel, out DeviceAccessSettings settings))
            {
                // Assigning inside the Add call lets the new entry flow straight into the config
                // call below.
                _settings.Add(deviceModel, settings = new DeviceAccessSettings(deviceModel));
            }

            config(settings);
        }

        public void ConfigureAllDevices(Action<DeviceAccessSettings> config)
        {
            // Every declared enum value is covered, including NONE.
            foreach(DeviceModel model in Enum.GetValues(typeof(DeviceModel)))
            {
                Configure(model, config);
            }
        }

        public void Configure(IEnumerable<DeviceModel> deviceModels, Action<DeviceAccessSettings> config)
        {
            foreach (DeviceModel model in deviceModels)
            {
                Configure(model, config);
            }
        }
    }
}
