/*
 * Prism module that does the same job for the UHEN25 device. Initialize registers this module in
 * the Unity container. Start resolves the shared DeviceConnection, builds a UHEN25Device with the
 * container's IDateTimeParser, attaches it to the connection, then initializes it. Stop does
 * nothing.
 */
using System.Collections.ObjectModel;
using Prism.Modularity;
using Microsoft.Practices.Unity;
using LanvaVo.Services;
using LanvaVo.Tools.Parsers;
using Castle.Core;

namespace LanvaVo.Device;

public class UHEN25Module : IModule, IStartable
{
    private IUnityContainer _container;

    public static Collection<string> DependsOn { get; } = new() { "InfoPage", "ParametersPage", "WeldsPage", "PomiarCisnieniaPage" };

    public UHEN25Module(IUnityContainer container)
    {
        this._container = container;
    }

    public void Initialize()
    {
        _container.RegisterInstance<UHEN25Module>(this);
    }

    public void Start()
    {
        var connection = _container.Resolve<DeviceConnection>();
        var device = new UHEN25Device(_container.Resolve<IDateTimeParser>());
        // The device is attached before Initialize so that it runs against the connection it will
        // use.
        connection.SetDevice(device);
        device.Initialize();
    }

    public void Stop()
    {
    }
}
