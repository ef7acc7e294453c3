/*
 * A Prism module that, once started, creates a ZEXN4000Device, attaches it to the shared
 * DeviceConnection and initializes it. Initialize only registers the module instance in the Unity
 * container.
 */
using Castle.Core;
using Microsoft.Practices.Unity;
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;
using Prism.Modularity;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;

namespace LanvaVo.Device
{
    public class ZEXN4000Module : IModule, IStartable
    {
        private IUnityContainer _container;

        /// <summary>
        /// Names of the pages this module lists as dependencies.
        /// </summary>
        public static Collection<string> DependsOn
        {
            get;
        } = new Collection<string>()
        {
            "InfoPage", "ParametersPage", "WeldsPage"
        };

        public ZEXN4000Module(IUnityContainer container)
        {
            _container = container;
        }

        public void Initialize()
        {
            _container.RegisterInstance(this);
        }

        public void Start()
        {
            // The device is attached to the connection before its own Initialize runs.
            var deviceConnection = _container.Resolve<DeviceConnection>();

            var device = new ZEXN4000Device(_container.Resolve<IDateTimeParser>());
            deviceConnection.SetDevice(device);
            device.Initialize();
        }

        public void Stop()
        {
        }
    }

}
