/*
 * Shows live device measurements on an OxyPlot chart: welding voltage and current plus three
 * temperatures, plotted against time. As a Prism module it subscribes to access-control events and
 * adds itself to the "main" region or removes itself, depending on the device connection and the
 * user's roles. Ribbon buttons start and stop a one-second timer. Each tick asks the device to
 * execute ReadMeasurements, then on the UI dispatcher appends one point to each series and moves
 * the time window to the last 30 seconds. A separate header class holds counters, a stream
 * position and fixed-size byte arrays.
 */
using ClaySharp;
using Microsoft.Practices.Unity;
using LanvaVo.Device;
using LanvaVo.MVVM;
using LanvaVo.Properties;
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
using System.Runtime.InteropServices.WindowsRuntime;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;

namespace LanvaVo.View
{
    /// <summary>
    /// Logika interakcji dla obiektu PomiarNapieciaPage 
    /// </summary>
    public partial class PomiarNapieciaPage : UserControl, IViewPage, IModule
    {
        #region Prywatne

        private IRegionManager _regionManager;
        private IUnityContainer _container;
        private DeviceConnection _connection;
        private IEventAggregator _agregator;

        private OxyPlot.PlotModel Model;

        private OxyPlot.Series.LineSeries NapiecieSeries;
        private OxyPlot.Series.LineSeries TempTrafoSeries;
        private OxyPlot.Series.LineSeries TempWewSeries;
        private OxyPlot.Series.LineSeries TempOtoczSeries;
        private OxyPlot.Series.LineSeries PradSeries;

        private OxyPlot.Axes.DateTimeAxis axisX;
        private System.Timers.Timer Timer;

        IDevice Device;

        #endregion

        #region Interface

        public string Title { get { return Lang.PomiarNapiecia; } }
        public void Initialize()
        {
            // Registers this instance, so later resolutions of PomiarNapieciaPage from the
            // container return this same object.
            _container.RegisterInstance<PomiarNapieciaPage>(this);

            // Passing true keeps a strong reference to the handler, so the subscription stays
            // alive without the subscriber holding it elsewhere.
            _agregator.GetEvent<AccessControlEvent>().Subscribe(AccessControlChange, true);

        }

        private void AccessControlChange(AccessControl ac)
        {
            // A connected user with neither the Service role nor the Measurements vendor role gets
            // false, and so does anyone while the device is disconnected.
            bool visible = _connection.Connected && (ac.ContainRole("Service") || ac.ContainVendorRole("Measurements"));
            // Finds an existing view in the region by comparing type names.
            var v = _regionManager.Regions["main"].Views.FirstOrDefault((view) => { return view.GetType().Name == "PomiarNapieciaPage"; });
            // The remove branch and the add branch each act only when the current state differs
            // from the wanted one, so repeated events with an unchanged state do nothing.
            if (v != null && !visible)
            {
                _regionManager.Regions["main"].Remove(v);
            }
            if (v == null && visible)
            {
                _regionManager.RegisterViewWithRegion("main", typeof(PomiarNapieciaPage));
            }

        }

        #endregion

        public PomiarNapieciaPage(IUnityContainer container_, IRegionManager regionManager, IEventAggregator agr)
        {
            InitializeComponent();

            _container = container_;
            _regionManager = regionManager;
            _agregator = agr;

            // Device comes from the shared connection and also serves as the data context for the
            // page's bindings.
            _connection = container_.Resolve<DeviceConnection>();
            this.DataContext = Device = _connection.Device;

            // The timer starts stopped, and its Elapsed handler runs on a thread-pool thread,
            // which is why the chart updates are dispatched to the UI thread.
            Timer = new System.Timers.Timer(1000);
            Timer.Elapsed += Timer_Tick;

            Model = new OxyPlot.PlotModel { Title = Lang.Wykres };
            Model.LegendOrientation = OxyPlot.LegendOrientation.Horizontal;
            Model.LegendPlacement = OxyPlot.LegendPlacement.Outside;
            Model.LegendPosition = OxyPlot.LegendPosition.BottomCenter;

            axisX = new DateTimeAxis
            {
                Position = AxisPosition.Bottom,
                Title = Lang.Czas,
                IntervalType = DateTimeIntervalType.Seconds,
            };


            // This is the only vertical axis added to the model, so all five series share one
            // scale.
            var axisY1 = new LinearAxis
            {
                Position = AxisPosition.Left,
                Title = Lang.RequiredVoltage,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Solid,
                MaximumPadding = 0.1
            };
            Model.Axes.Add(axisY1);

            axisX.MajorGridlineStyle = LineStyle.Solid;
            axisX.MinorGridlineStyle = LineStyle.Solid;

            var axisY2 = new LinearAxis { Position = AxisPosition.Left, Title = Lang.Temp };

            Model.Axes.Add(axisX);

            NapiecieSeries = new OxyPlot.Series.LineSeries()
            {
                Title = Lang.NapiecieZgrzewania,
                MarkerType = MarkerType.None,
            };
            Model.Series.Add(NapiecieSeries);

            TempTrafoSeries = new OxyPlot.Series.LineSeries()
            {
                Title = Lang.TransformerTemperature,
                MarkerType = MarkerType.None,
            };
            Model.Series.Add(TempTrafoSeries);

            TempWewSeries = new OxyPlot.Series.LineSeries()
            {
                Title = Lang.InternalTemperature,
                MarkerType = MarkerType.None,
            };
            Model.Series.Add(TempWewSeries);

            TempOtoczSeries = new OxyPlot.Series.LineSeries()
            {
                Title = Lang.AmbientTemperature,
                MarkerType = MarkerType.None,
            };
            Model.Series.Add(TempOtoczSeries);

            PradSeries = new OxyPlot.Series.LineSeries()
            {
                Title = Lang.WeldingCurrent,
                MarkerType = MarkerType.None,
            };
            Model.Series.Add(PradSeries);

            plotView.Model = Model;

        }

        /// <summary>
        /// Each tick produces exactly one point per series.
        /// </summary>
        private async void Timer_Tick(object sender, EventArgs e)
       {
            // Called on the timer thread before the UI work is queued.
            Device.Execute(DeviceAction.ReadMeasurements);
            await Dispatcher.BeginInvoke(new Action(() =>
            {

                // One timestamp is shared by all five points so they line up at the same x
                // position.
                DateTime now = DateTime.Now;
                // Values are rounded to one decimal; for example 230.46 becomes 230.5.
                NapiecieSeries.Points.Add(new OxyPlot.DataPoint(DateTimeAxis.ToDouble(now), Math.Round(Device.WeldingPower.Voltage, 1)));
                // A null temperature is plotted as 0 rather than skipped.
                TempTrafoSeries.Points.Add(new OxyPlot.DataPoint(DateTimeAxis.ToDouble(now), Math.Round(Device.Temperatures.Transformer.GetValueOrDefault(), 1)));
                TempWewSeries.Points.Add(new OxyPlot.DataPoint(DateTimeAxis.ToDouble(now), Math.Round(Device.Temperatures.Inside.GetValueOrDefault(), 1)));
                TempOtoczSeries.Points.Add(new OxyPlot.DataPoint(DateTimeAxis.ToDouble(now), Math.Round(Device.Temperatures.Outside.GetValueOrDefault(), 1)));
                PradSeries.Points.Add(new OxyPlot.DataPoint(DateTimeAxis.ToDouble(now), Math.Round(Device.WeldingPower.Current, 1)));

                // Only the minimum is set, so the chart shows the last 30 seconds while older
                // points stay in the series and keep accumulating until cleared. For example, a
                // tick at t=100 s moves the left edge to 70 s.
                axisX.Minimum = DateTimeAxis.ToDouble(DateTime.Now.AddSeconds(-30));

                // Passing true tells OxyPlot the data changed, so it re-reads the points.
                plotView.InvalidatePlot(true);
            }));
        }

        #region IView

        public void OnActivate()
        {
            // Bindings and the timer read the device connected when the page is shown.
            this.DataContext = Device = _connection.Device;
        }

        public void OnDeactivate()
        {
           
        }

        #endregion

        private void RibbonButton_Click(object sender, RoutedEventArgs e)
        {
            // Resumes ticking and leaves the points already collected in place.
            Timer.Start();
        }

        private void RibbonButton_Click_1(object sender, RoutedEventArgs e)
        {
            Timer.Stop();
        }

        private void RibbonButton_Click_2(object sender, RoutedEventArgs e)
        {
            // Empties all five series; the time axis minimum stays where the last tick left it.
            NapiecieSeries.Points.Clear();
            TempTrafoSeries.Points.Clear();
            TempWewSeries.Points.Clear();
            TempOtoczSeries.Points.Clear();
            PradSeries.Points.Clear();

            plotView.InvalidatePlot(true);
        }
    }

    /// <summary>
    /// A plain data holder whose fields are public and set directly.
    /// </summary>
    public class ZgrzewyHeader
    {
        public byte[] HASH;
        public UInt16 Count;
        public UInt16 LastNumer;
        public UInt16 LastGlobalNumer;
        public UInt32 StreamPosition;
        public byte[] Temp;

        /// <summary>
        /// Starts with a 4-byte HASH, a 20-byte Temp and every counter and the position at zero.
        /// The 16-bit counters can hold values up to 65535.
        /// </summary>
        public ZgrzewyHeader()
        {
            HASH = new byte[4];
            Temp = new byte[20];
            Count = 0;
            LastNumer = 0;
            LastGlobalNumer = 0;
            StreamPosition = 0;
        }


    }
}
