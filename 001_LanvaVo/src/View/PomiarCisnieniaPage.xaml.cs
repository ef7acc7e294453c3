/*
 * Plots a device's hydraulic pressure against time. The constructor builds a one-series OxyPlot
 * chart and adds the page's ribbon tab templates. Initialize subscribes to access-control changes,
 * which add the page to the "main" region or remove it depending on the "Service" role. OnActivate
 * must run first, because it sets the _device that the ribbon handlers, CleanChart and
 * OnDeactivate use. The Start button hooks UpdateChart onto the device's timer tick, so each tick
 * reads a measurement and appends one point. The x axis always shows a window ending 30 seconds
 * before the newest sample.
 */
using Microsoft.Practices.Unity;
using LanvaVo.Device;
using LanvaVo.MVVM;
using LanvaVo.Resources;
using LanvaVo.Services;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Prism.Events;
using Prism.Modularity;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LanvaVo.View
{
    /// <summary>
    /// Interaction logic for PomiarCisnieniaPage.xaml
    /// </summary>
    public partial class PomiarCisnieniaPage : UserControl, IViewPage, IModule
    {
        public string Title => Lang.PomiarCisnienia;

        private PlotModel Model;
        private LineSeries CisnieniSeries;
        private DateTimeAxis axisX;
        private IUnityContainer _container;
        private DeviceConnection _connection;
        private System.Timers.Timer Timer;
        private IEventAggregator _agregator;
        private IRegionManager _regionManager;

        private IDevice _device;

        public PomiarCisnieniaPage(IUnityContainer container_, IRegionManager regionManager, IEventAggregator agr)
        {
            InitializeComponent();
            _container = container_;
            _agregator = agr;
            _regionManager = regionManager;
            _connection = _container.Resolve<DeviceConnection>();
            // These Resources lookups need InitializeComponent to have run first, because the
            // templates are defined in the page's XAML.
            _container.Resolve<RibbonService>().AddTab((ControlTemplate)Resources["pressureTab"]);
            _container.Resolve<RibbonService>().AddContextualTabGroup((ControlTemplate)Resources["pressureContextual"]);
            DataContext = _connection.Device;

            Model = new PlotModel { Title = Lang.Wykres };
            Model.LegendOrientation = LegendOrientation.Horizontal;
            Model.LegendPlacement = LegendPlacement.Outside;
            Model.LegendPosition = LegendPosition.BottomCenter;

            axisX = new DateTimeAxis { Position = AxisPosition.Bottom, Title = Lang.Czas };
            axisX.IntervalType = DateTimeIntervalType.Seconds;
            Axis axisCisnienie = new LinearAxis { Position = AxisPosition.Left, Title = Lang.Pressure };
            axisCisnienie.MajorGridlineStyle = LineStyle.Solid;
            axisCisnienie.MinorGridlineStyle = LineStyle.Solid;
            // Adds 10 % headroom above the highest plotted pressure.
            axisCisnienie.MaximumPadding = 0.1;
            axisX.MajorGridlineStyle = LineStyle.Solid;
            axisX.MinorGridlineStyle = LineStyle.Solid;

            Model.Axes.Add(axisX);
            Model.Axes.Add(axisCisnienie);

            CisnieniSeries = new OxyPlot.Series.LineSeries();
            CisnieniSeries.Title = Lang.WykresCisnienia;
            CisnieniSeries.MarkerType = MarkerType.None;

            Model.Series.Add(CisnieniSeries);
            plotView.Model = Model;
        }

        public void Initialize()
        {
            _container.RegisterInstance(this);
            // The handler runs on the publisher's thread. Passing true for
            // keepSubscriberReferenceAlive holds a strong reference, so the page stays subscribed
            // while the aggregator lives.
            _agregator.GetEvent<AccessControlEvent>().Subscribe(AccessControlChange, ThreadOption.PublisherThread, true);
        }

        public void OnActivate()
        {
            _device = _connection.Device;
            this.DataContext = _device;
            _container.Resolve<RibbonService>().ShowContextualTab(Lang.PomiarCisnienia);
            CleanChart();
        }

        public void OnDeactivate()
        {
            // Stops sampling when the page is left, so no ticks update a hidden chart.
            _device.OnTimerTickActions -= UpdateChart;
            _container.Resolve<RibbonService>().HideContextualTab(Lang.PomiarCisnienia);
        }

        private void AccessControlChange(AccessControl ac)
        {
            bool isServiceAccess = ac.ContainRole("Service");
            // The page is matched by type name in the "main" region. It is registered only when
            // Service access is granted and it is missing, and removed only when access is lost
            // and it is present.
            object pressurePage = _regionManager.Regions["main"].Views.FirstOrDefault(v => v.GetType().Name == "PomiarCisnieniaPage");
            if (isServiceAccess && pressurePage == null)
            {
                _regionManager.RegisterViewWithRegion("main", typeof(PomiarCisnieniaPage));
            }
            if (!isServiceAccess && pressurePage is not null)
            {
                _regionManager.Regions["main"].Remove(pressurePage);
            }
        }

        private void RibbonButton_Click(object sender, RoutedEventArgs e)
        {
            CleanChart();
            // Removing first keeps a single handler, so pressing Start twice still takes one
            // sample per tick.
            _device.OnTimerTickActions -= UpdateChart;
            _device.OnTimerTickActions += UpdateChart;
        }

        private void RibbonButton_Click_1(object sender, RoutedEventArgs e)
        {
            _device.OnTimerTickActions -= UpdateChart;
        }

        private void UpdateChart()
        {

            _device.Execute(DeviceAction.ReadMeasurements);
            // Pressure is rounded to one decimal, for example 12.34 becomes 12.3. The time is
            // stored as OxyPlot's double date value.
            CisnieniSeries.Points.Add(new DataPoint(DateTimeAxis.ToDouble(DateTime.Now), Math.Round(_device.HydraulicActuator.Pressure,1)));
            // Only the minimum is moved, to 30 seconds before now. Older points stay in the series
            // but fall left of the visible range, and the maximum still scales automatically.
            axisX.Minimum = DateTimeAxis.ToDouble(DateTime.Now.AddSeconds(-30));
            plotView.InvalidatePlot(true);
        }

        private void RibbonButton_Click_2(object sender, RoutedEventArgs e)
        {
            CleanChart();
        }

        private void CleanChart()
        {
            CisnieniSeries.Points.Clear();
            // Clearing re-seeds the series with the current pressure, so the chart is never empty
            // after a reset.
            CisnieniSeries.Points.Add(new DataPoint(DateTimeAxis.ToDouble(DateTime.Now), Math.Round(_device.HydraulicActuator.Pressure, 1)));
            axisX.Minimum = DateTimeAxis.ToDouble(DateTime.Now.AddSeconds(-30));
            plotView.InvalidatePlot(true);
        }

    }
}
