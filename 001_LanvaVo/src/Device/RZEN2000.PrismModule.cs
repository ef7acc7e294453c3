/*
 * Prism module that puts the RZEN2000 device onto the shared connection. Initialize registers the
 * module instance in the Unity container. Start resolves the DeviceConnection and a date-time
 * parser, builds the device, attaches it and initializes it. Stop does nothing.
 */
using System.Collections.ObjectModel;
using Prism.Modularity;
using Microsoft.Practices.Unity;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;
using Castle.Core;

namespace LanvaVo.Device;

public class RZEN2000Module : IModule, IStartable
{
    private IUnityContainer _container;

    public static Collection<string> DependsOn { get; } = new() { "InfoPage", "ParametersPage", "WeldsPage", "PomiarCisnieniaPage" };

    public RZEN2000Module(IUnityContainer container)
    {
        this._container = container;
    }

    public void Initialize()
    {
        _container.RegisterInstance<RZEN2000Module>(this);
    }

    public void Start()
    {
        var connection = _container.Resolve<DeviceConnection>();
        var device = new RZEN2000Device(_container.Resolve<IDateTimeParser>());
        // The device is attached before device.Initialize is called, because Initialize checks
        // Connection.Connected.
        connection.SetDevice(device);
        device.Initialize();
    }

    public void Stop()
    {
    }
}
