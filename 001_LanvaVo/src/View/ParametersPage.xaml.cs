/*
 * Shows the connected device's parameters as a Prism module page. Initialize registers the page,
 * its ribbon tabs and its region view. OnActivate binds the page to the connection's current
 * device, and while that device is connected it hooks two handlers to the device's timer tick.
 * OnDeactivate unhooks them again. If the connection swaps its Device while the page is visible,
 * OnActivate runs again. Access-control changes recompute which ribbon buttons are shown. Each
 * write button shows a busy window, runs its device actions in sequence, and hides the window when
 * they finish.
 */
namespace LanvaVo.View
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Device;
    using Microsoft.Practices.Unity;
    using MVVM;
    using Prism.Events;
    using Prism.Modularity;
    using Prism.Regions;
    using Resources;
    using Services;
    using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

    public partial class ParametersPage : IViewPage, IModule
    {
        public string Title => Lang.Parameters;
        
        /// <summary>
        /// Device bound by the last OnActivate; kept so its tick handlers can be removed before a
        /// new device replaces it.
        /// </summary>
        private Device.IDevice _device;
        private readonly DeviceConnection _connection;
        private readonly IUnityContainer _container;
        private readonly AccessControl _accessControl;
        private readonly BusyService _busyService;
        /// <summary>
        /// Shared by the write handlers: StartTask(750) is called before the device work and
        /// FinishTask is awaited after it, before the busy window is hidden.
        /// </summary>
        private MinTaskDelay _minTaskDelay = new MinTaskDelay();
        private readonly IRegionManager _regionManager;
        /// <summary>
        /// Set by OnActivate and cleared by OnDeactivate; ConnectionWatcher rebinds only while it
        /// is true.
        /// </summary>
        private bool _isVisible;

        public ParametersPage(IUnityContainer container, IRegionManager regionManager, IEventAggregator agr)
        {
            InitializeComponent();
            _container = container;
            _regionManager = regionManager;
            _connection = _container.Resolve<DeviceConnection>();
            _accessControl = _container.Resolve<AccessControl>();
            _busyService = _container.Resolve<BusyService>();
            // Subscribed once in the constructor; the handler itself ignores changes while the
            // page is hidden.
            _connection.PropertyChanged += ConnectionWatcher;
        }

        private void ConnectionWatcher(object sender, PropertyChangedEventArgs e)
        {
            // OnActivate is queued on the page's dispatcher so DataContext and tick subscriptions
            // are rebuilt on the UI thread.
            if (_isVisible && e.PropertyName.Equals("Device"))
                Dispatcher?.BeginInvoke(new Action(OnActivate));
        }

        public void Initialize()
        {
            // Registering this instance makes later container resolves of ParametersPage,
            // including the region registration below, use this same object.
            _container.RegisterInstance(this);

            _container.Resolve<RibbonService>().AddTab((ControlTemplate)Resources[Keys.AdvancedParametersTab]);
            _container.Resolve<RibbonService>().AddContextualTabGroup((ControlTemplate)Resources[Keys.AdvancedParametersContextual]);

            _regionManager.RegisterViewWithRegion("main", typeof(ParametersPage));
        }

        public void OnActivate()
        {
            _isVisible = true;
            // Unhook from the outgoing device first, so it stops calling this page after the
            // connection switches devices.
            if (_device != null)
            {
                _device.OnTimerTickActions -= UpdateCorrections;
                _device.OnTimerTickActions -= ReadCurrentMeasurements;
            }
            _device = _connection.Device;
            DataContext = _device;

            _container.Resolve<RibbonService>().ShowContextualTab(Lang.AdvancedParameters);

            SetButtonsVisibility();

            // Removing before adding keeps exactly one subscription however many times OnActivate
            // runs.
            _accessControl.PropertyChanged -= OnAccessControlChanged;
            _accessControl.PropertyChanged += OnAccessControlChanged;

            // Also remove-before-add on the new device, so repeated activation on the same device
            // never doubles the tick actions.
            _device.OnTimerTickActions -= UpdateCorrections;
            _device.OnTimerTickActions -= ReadCurrentMeasurements;

            // When disconnected the device is still shown as DataContext, but no writes or reads
            // happen on tick.
            if (_connection.Connected)
            {
                _device.OnTimerTickActions += UpdateCorrections;
                _device.OnTimerTickActions += ReadCurrentMeasurements;
            }
        }

        public void OnDeactivate()
        {
            _isVisible = false;
            // Expects OnActivate to have run first, because _device is dereferenced here.
            _device.OnTimerTickActions -= UpdateCorrections;
            _device.OnTimerTickActions -= ReadCurrentMeasurements;
            _accessControl.PropertyChanged -= OnAccessControlChanged;
            _container.Resolve<RibbonService>().HideContextualTab(Lang.AdvancedParameters);
        }

        private void OnAccessControlChanged(object sender, PropertyChangedEventArgs e)
        {
            SetButtonsVisibility();
        }

        /// <summary>
        /// Each button appears only if the device reports that it can execute the matching action
        /// and the access rule also holds; otherwise it is collapsed. For example, a service user
        /// whose device cannot run ProgramBluetooth gets a collapsed Bluetooth button.
        /// </summary>
        private void SetButtonsVisibility()
        {
            VisibilityManager.FormatMemoryButton.Visible = (_accessControl.IsService || _device.RecordWelding.Enabled) && _device.CanExecute(DeviceAction.FormatMemory)
                ? Visibility.Visible
                : Visibility.Collapsed;

            VisibilityManager.UpdateTraceabilityButton.Visible = _device.TraceabilityDataBase != null && _device.CanExecute(DeviceAction.WriteTraceability)
                ? Visibility.Visible
                : Visibility.Collapsed;

            VisibilityManager.UpdateAdvancedParametersButton.Visible = (_accessControl.IsService || _accessControl.CalibrationDate) && _device.CanExecute(DeviceAction.WriteAdvancedParameters)
                ? Visibility.Visible
                : Visibility.Collapsed;

            VisibilityManager.ProgramBluetoothButton.Visible = _accessControl.IsService && _device.CanExecute(DeviceAction.ProgramBluetooth)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void UpdateCorrections()
        {
            _device.Execute(DeviceAction.WriteCorrections);
        }

        private void ReadCurrentMeasurements()
        {
           _device.Execute(DeviceAction.ReadMeasurements);
        }

        /// <summary>
        /// Nothing happens unless the user answers Yes; the action goes to the connection's current
        /// device.
        /// </summary>
        private async void FormatMemory_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Lang.EraseWeldsAndResetCounterQuestion, Lang.Message, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                _busyService.ShowBusyWindow(Lang.Formatting);
                _minTaskDelay.StartTask(750);
                await _connection.Device.ExecuteAsync(DeviceAction.FormatMemory);
                await _minTaskDelay.FinishTask();
                _busyService.HideBusyWindow();
            }
        }

        private async void UpdateBasicParameters_Click(object sender, RoutedEventArgs e)
        {
            _busyService.ShowBusyWindow(Lang.UpdatingDataMessage);
            _minTaskDelay.StartTask(750);
            // The stop is awaited first, so the write starts only after calibration has been
            // stopped.
            await _connection.Device.ExecuteAsync(DeviceAction.CalibrationStop);
            await _connection.Device.ExecuteAsync(DeviceAction.WriteBasicParameters);
            await _minTaskDelay.FinishTask();
            _busyService.HideBusyWindow();
        }

        private async void UpdateAdvancedParameters_Click(object sender, RoutedEventArgs e)
        {
            _busyService.ShowBusyWindow(Lang.UpdatingDataMessage);
            _minTaskDelay.StartTask(750);
            await _connection.Device.ExecuteAsync(DeviceAction.CalibrationStop);
            await _connection.Device.ExecuteAsync(DeviceAction.WriteAdvancedParameters);
            await _minTaskDelay.FinishTask();
            _busyService.HideBusyWindow();
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if(sender is ScrollViewer scrollViewer)
            {
                // Wheel-up gives a positive Delta, so the offset shrinks and the view scrolls up:
                // offset 300 with Delta 120 becomes 180. Marking the event handled keeps nested
                // controls from scrolling as well.
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - e.Delta);
                e.Handled = true;
            }
        }

        private async void UpdateTraceability_Click(object sender, RoutedEventArgs e)
        {
            _busyService.ShowBusyWindow(Lang.UpdatingDataMessage);
            _minTaskDelay.StartTask(750);
            await _connection.Device.ExecuteAsync(DeviceAction.CalibrationStop);
            await _connection.Device.ExecuteAsync(DeviceAction.WriteTraceability);
            await _minTaskDelay.FinishTask();
            _busyService.HideBusyWindow();
        }

        /// <summary>
        /// Unlike the other writes, this sends no CalibrationStop and uses no minimum delay, so the
        /// busy window closes as soon as the action completes.
        /// </summary>
        private async void ProgramBluetooth_Click(object sender, RoutedEventArgs e)
        {
            _busyService.ShowBusyWindow(Lang.UpdatingDataMessage);
            await _connection.Device.ExecuteAsync(DeviceAction.ProgramBluetooth);
            _busyService.HideBusyWindow();
        }
    }
}
