using System.Collections.Generic;
using LanvaVo.Device;
using LanvaVo.Device.Parameters;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;
using Microsoft.Practices.ServiceLocation;
using Microsoft.Practices.Unity;
using Prism.Events;

namespace LanvaVo.Tests
{
    /// <summary>
    /// The services the device modules and pages take from the container, registered as the
    /// Bootstrapper does (with no traceability data), and reached through the service locator.
    /// </summary>
    static class TestContainer
    {
        class NoTraceability : ITraceabilityDataBase
        {
            public ICollection<ITraceabilityCompound> Compounds { get; set; } = new List<ITraceabilityCompound>();
            public ICollection<ITraceabilityComponent> Components { get; set; } = new List<ITraceabilityComponent>();
            public ICollection<ITraceabilityManufacturer> Manufacturers { get; set; } = new List<ITraceabilityManufacturer>();
            public ICollection<ITraceabilityManufacturer> CustomManufacturers { get; set; } = new List<ITraceabilityManufacturer>();
        }

        internal static IUnityContainer Create()
        {
            var c = new UnityContainer();
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(c));
            c.RegisterInstance(new AccessControl());
            c.RegisterInstance(new DeviceConnection());
            c.RegisterInstance<ITraceabilityDataBase>(new NoTraceability());
            c.RegisterInstance<IDateTimeParser>(new DateTimeParser(new string[0], new string[0]));
            c.RegisterInstance<IEventAggregator>(new EventAggregator());
            c.RegisterType<ZgrzewyFileTools>(new ContainerControlledLifetimeManager());
            return c;
        }

        /// <summary>
        /// Starts the module found by the brand's name, as MainWindow.StartModule does on connect,
        /// and gives the device it puts on the connection.
        /// </summary>
        internal static DeviceBase Start(this IUnityContainer c, DeviceBrand brand)
        {
            var module = typeof(DeviceBase).Assembly.GetType("LanvaVo.Device." + brand + "Module");
            ((Castle.Core.IStartable)c.Resolve(module)).Start();
            return c.Resolve<DeviceConnection>().Device;
        }
    }
}
