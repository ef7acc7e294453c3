/*
 * Provides a log page that, while active, asks the connected device to read its log on every fifth
 * device timer tick. OnActivate rebinds to the device currently held by the connection, resets the
 * tick counter and hooks ReadLog into the device's tick actions; OnDeactivate unhooks it. As a
 * Prism module, Initialize registers the instance in the container and subscribes to
 * access-control events. Those events add the page's view to the "main" region or remove it,
 * depending on connection state and roles.
 */
using System;
using System.Linq;
using Microsoft.Practices.Unity;
using LanvaVo.Device;
using LanvaVo.MVVM;
using LanvaVo.Resources;
using LanvaVo.Services;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;

namespace LanvaVo.View
{
    /// <summary>
    /// Interaction logic for LoggingPage.xaml
    /// </summary>
    public partial class LoggingPage : IViewPage, IModule
    {
        private DeviceBase _device;
        private readonly IRegionManager _regionManager;
        private readonly IUnityContainer _container;
        private readonly DeviceConnection _connection;
        private readonly IEventAggregator _agregator;
        public string Title => Lang.Logs;
        private int _timerTick;

        public LoggingPage(IUnityContainer container, IRegionManager regionManager, IEventAggregator agregator)
        {
            InitializeComponent();
            _container = container;
            this._agregator = agregator;
            _connection = _container.Resolve<DeviceConnection>();
            // The bound device can change later, so OnActivate reads it from the connection again
            // each time.
            DataContext = _device = _container.Resolve<DeviceConnection>().Device;
            _regionManager = regionManager;
        }

        public void OnActivate()
        {
            DataContext = _device = _connection.Device;
            _timerTick = 0;
            // Removing before adding leaves a single ReadLog handler even when OnActivate runs
            // twice without OnDeactivate in between.
            _device.OnTimerTickActions -= ReadLog;
            _device.OnTimerTickActions += ReadLog;
        }

        public void OnDeactivate()
        {
            _device.OnTimerTickActions -= ReadLog;
        }

        private void ReadLog()
        {
            // Post-increment tests the old value: ticks 0, 5, 10 read the log and ticks 1 to 4
            // skip. Because OnActivate resets the counter, the first tick after activation reads
            // at once.
            if (_timerTick++ % 5 == 0)
            {
                _device?.Execute(DeviceAction.ReadLog);
            }
        }

        #region IModule methods

        public void Initialize()
        {
            _container.RegisterInstance<LoggingPage>(this);
            // The true argument keeps a strong reference to the handler, so the subscription lasts
            // as long as the aggregator.
            _agregator.GetEvent<AccessControlEvent>().Subscribe(AccessControlChange, true);
        }

        private void AccessControlChange(AccessControl ac)
        {
            // The page is shown only while connected and when the user has the "Service" role or
            // the "Logging" vendor role.
            var isVisible = _connection.Connected && (ac.ContainRole("Service") || ac.ContainVendorRole("Logging"));
            // Matches by type name, so any view whose class is named LoggingPage counts as already
            // present.
            var alreadyRegistered = _regionManager.Regions["main"].Views.FirstOrDefault(v => v.GetType().Name == @"LoggingPage");
            if (alreadyRegistered != null && !isVisible)
            {
                _regionManager.Regions["main"].Remove(alreadyRegistered);
            }
            if (alreadyRegistered == null && isVisible)
            {
                _regionManager.RegisterViewWithRegion("main", typeof(LoggingPage));
            }
        }
        #endregion
    }
}
