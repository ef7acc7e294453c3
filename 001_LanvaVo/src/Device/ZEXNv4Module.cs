/*
 * Creates the ZEXNv4 device at start-up and hooks it into the application. Initialize registers
 * this module instance in the Unity container. Start resolves DeviceConnection, IDateTimeParser
 * and ZgrzewyFileTools from that container, so all three must already be registered when it runs.
 * It builds the device with the parser, attaches it to the connection and sends every file opened
 * through the weld file tool to the device.
 */
using System.Collections.ObjectModel;
using Castle.Core;
using Microsoft.Practices.Unity;
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using LanvaVo.Services.Brandings;
using LanvaVo.Tools.Parsers;
using Prism;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;

namespace LanvaVo.Device
{
    public class ZEXNv4Module : IModule, IStartable
    {
        private IUnityContainer _container;

        public ZEXNv4Module(IUnityContainer container)
        {
            _container = container;
        }

        public static Collection<string> DependsOn { get; } = new Collection<string>
        {
            "InfoPage",
            "ParametersPage",
            "WeldsPage",
        };

        public event OnDeviceRecognitionDelegate OnDeviceRecognition;

        public void Initialize()
        {
            _container.RegisterInstance(this);
        }

        public void Start()
        {
            var connection = _container.Resolve<DeviceConnection>();
            var dateTimeParser = _container.Resolve<IDateTimeParser>();

            ZEXNv4Device dev = new ZEXNv4Device(dateTimeParser);
            connection.SetDevice(dev);
            // The handler casts the event argument to string, so any other payload throws
            // InvalidCastException. After loading, it returns the device's type to whoever raised
            // FileOpened.
            _container.Resolve<ZgrzewyFileTools>().FileOpened += file => { dev.LoadFromFile((string)file); return dev.DeviceType;};
            dev.Initialize();
        }

        public void Stop()
        {
        }
    }
}
