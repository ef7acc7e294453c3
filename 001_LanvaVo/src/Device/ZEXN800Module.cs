/*
 * Prism module that, when started, builds a ZEXN800Device, hands it to the shared DeviceConnection
 * and loads into it each file opened through ZgrzewyFileTools. Initialize registers this module
 * instance in the Unity container. Start resolves its services from the same container, so they
 * must already be registered when Start runs.
 */
using LanvaVo.Services;
using LanvaVo.Tools;
using LanvaVo.Tools.Parsers;
using LanvaVo.View;
using System.Collections.ObjectModel;
using Castle.Core;
using Microsoft.Practices.Unity;
using Prism.Modularity;


namespace LanvaVo.Device
{
    public class ZEXN800Module : IModule , IStartable
    {
        #region fields

        private IUnityContainer _container;

        #endregion

        public ZEXN800Module(IUnityContainer container)
        {
            _container = container;
        }

        public void Initialize()
        {
            _container.RegisterInstance(this);
        }
      
        /// <summary>
        /// The page names come from nameof, so renaming one of those page classes changes the
        /// matching string here.
        /// </summary>
        public static Collection<string> DependsOn { get; } = new Collection<string>
        {
            nameof(InfoPage),
            nameof(ParametersPage),
            nameof(WeldsPage)
        };

        public void Start()
        {
            var connection = _container.Resolve<DeviceConnection>();
            var dev        = new ZEXN800Device(_container.Resolve<IDateTimeParser>());
            connection.SetDevice(dev);
            // The handler casts each opened file to SerializableStruct, so a file of another type
            // throws InvalidCastException. It returns the device type to the event's caller.
            _container.Resolve<ZgrzewyFileTools>().FileOpened += file =>
            {
                dev.LoadFromSerializableStruct((SerializableStruct)file);
                return dev.DeviceType;
            };
            // Runs last, after the device is set on the connection and the file handler is
            // attached.
            dev.Initialize();
        }

        public void Stop()
        {
           
        }
    }
}
