/*
 * Code-behind for calibration controls that sends start and stop commands to the device bound as
 * DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LanvaVo.Device;
using LanvaVo.Services;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace LanvaVo.View.Parameters
{
    /// <summary>
    /// Interaction logic for CalibrationMode.xaml
    /// </summary>
    public partial class CalibrationMode : UserControl
    {
        private IDevice _device;
        public CalibrationMode()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;

        }

        /// <summary>
        /// Keeps the last IDevice seen; a DataContext that is not an IDevice leaves the earlier
        /// device in place.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            var device = DataContext as IDevice;
            if (device != null)
            {
                _device = device;

            }
        }
        private async void CalibrationStart_Click(object sender, RoutedEventArgs e)
        {
            // Uses the device captured when the DataContext changed, so a device has to be bound
            // before this click.
            await _device.ExecuteAsync(DeviceAction.CalibrationStart);
        }

        private async void CalibrationStop_Click(object sender, RoutedEventArgs e)
        {
            await _device.ExecuteAsync(DeviceAction.CalibrationStop);
        }
    }
}
