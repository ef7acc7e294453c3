/*
 * Registers this module in the Unity container during initialization, and on Start builds a
 * BascomDevice with the injected date-time parser, attaches it to the resolved DeviceConnection
 * and initializes it. It also hooks ZgrzewyFileTools.FileOpened so that each opened file is loaded
 * into that same device and its DeviceType is returned to whoever raised the event.
 */
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using LanvaVo.Device;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;
using Prism.Modularity;
using System;
using System.Collections.ObjectModel;

namespace LanvaVo.Device
{
    public class BASCOMModule : IModule, Castle.Core.IStartable
    {
        private IUnityContainer _container;
        private readonly IDateTimeParser dateTimeParser;

        public static Collection<string> DependsOn { get; } = new Collection<string> { "InfoPage", "ParametersPage", "WeldsPage", "EkranyLCD" };

        public BASCOMModule(IUnityContainer container, IDateTimeParser dateTimeParser)
        {
            _container = container;
            this.dateTimeParser = dateTimeParser ?? throw new ArgumentNullException(nameof(dateTimeParser));
        }
        public void Initialize()
        {
            _container.RegisterInstance(this);
        }

        public void Start()
        {
            var devConnection = _container.Resolve<DeviceConnection>();
            var dev = new BascomDevice(dateTimeParser);
            devConnection.SetDevice(dev);
            dev.Initialize();
            var zftools = _container.Resolve<ZgrzewyFileTools>();
            // The handler captures the local dev, so every later FileOpened goes to the device
            // created in this Start call.
            zftools.FileOpened += (fileName) => 
            { 
                // The event argument is cast to string, so a non-string argument throws
                // InvalidCastException before loading.
                dev.LoadFromFile((string)fileName); 
                return dev.DeviceType; 
            };
        }

        public void Stop()
        {
        }
    }
}
