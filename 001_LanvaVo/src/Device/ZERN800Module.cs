/*
 * Registers itself in the Unity container on Initialize. On Start, it attaches a new ZERN800Device
 * to the DeviceConnection resolved from that container, then initializes the device.
 */
using Castle.Core;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Prism.Modularity;

namespace LanvaVo.Device
{
    public class ZERN800Module : IModule, IStartable
    {
        IUnityContainer _container;

        public ZERN800Module(IUnityContainer container)
        {
            _container = container;
        }

        public void Initialize()
        {
            _container.RegisterInstance(this);
        }

        public void Start()
        {
            var connection = _container.Resolve<LanvaVo.Services.DeviceConnection>();
            ZERN800Device device = new ZERN800Device();
            // SetDevice runs before device.Initialize, so the connection already holds the device
            // while it initializes.
            connection.SetDevice(device);
            device.Initialize();
        }

        public void Stop()
        {
            return;
        }

        public static System.Collections.ObjectModel.Collection<string> DependsOn { get; } = new System.Collections.ObjectModel.Collection<string>() {
            "InfoPage", "ParametersPage", "WeldsPage",
            "PomiarNapieciaPage", "LoggingPage" };

    }
}
