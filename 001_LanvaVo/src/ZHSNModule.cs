/*
 * A Prism module that registers itself in the Unity container when it is initialized and, when it
 * is started, creates a ZHSNDevice and attaches it to the shared device connection.
 */
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;
using System.Collections.ObjectModel;
using Prism.Modularity;
using Castle.Core;
using Microsoft.Practices.Unity;
using LanvaVo.Device;

using Microsoft.Practices.ServiceLocation;
using Prism.Events;
using Media = System.Windows.Media;
using LanvaVo.Common;

namespace LanvaVo.Device
{
    public class ZHSNModule : IModule, IStartable
    {
        /// <summary>
        /// Names of the modules that this module declares it depends on.
        /// </summary>
        public static Collection<string> DependsOn { get; } = new Collection<string> { "InfoPage", "ParametersPage", "WeldsPage", "PomiarCisnieniaPage" };

        public ZHSNModule(IUnityContainer container)
        {
            _container = container;
        }

        readonly IUnityContainer _container;

        public async void Initialize()
        {
            _container.RegisterInstance(this);
        }

        public void Start()
        {
            // The device is handed to the connection before its own Initialize call, so the
            // connection already holds it while initialization runs.
            var deviceConnection = _container.Resolve<DeviceConnection>();
            var device = new Device.ZHSNDevice(_container.Resolve<IDateTimeParser>());
            deviceConnection.SetDevice(device);
            device.Initialize();
        }

        /// <summary>
        /// Nothing is torn down here; the device created in Start is left attached.
        /// </summary>
        public void Stop()
        {
        }
    }
}
