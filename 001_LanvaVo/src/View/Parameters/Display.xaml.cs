/*
 * Code-behind for display controls that send brightness-down and brightness-up commands to the
 * device bound as DataContext.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using LanvaVo.Device;
using LanvaVo.Services;
using Xceed.Wpf.Toolkit;

namespace LanvaVo.View.Parameters
{
    /// <summary>
    /// Interaction logic for Display.xaml
    /// </summary>
    public partial class Display : UserControl
    {
        private IDevice _device;
        public Display()
        {
            InitializeComponent();
            DataContextChanged += OnDataContextChanged;

        }

        /// <summary>
        /// Caches the last DataContext that is an IDevice; any other value leaves the cached device
        /// unchanged.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            var device = DataContext as IDevice;
            if (device != null)
            {
                _device = device;

            }


        }
        private async void DecreaseDisplayBrightness_Click(object sender, RoutedEventArgs e)
        {
            // A click made before any device was bound does nothing.
            if (_device != null)
            {
                await _device.ExecuteAsync(DeviceAction.DecreaseDisplayBrightness);

            }
        }

        private async void IncreaseDisplayBrightness_Click(object sender, RoutedEventArgs e)
        {
            if (_device != null)
            {
                // Awaited, so the handler returns to the UI thread only after the device call
                // finishes.
                await _device.ExecuteAsync(DeviceAction.IncreaseDisplayBrightness);

            }
        }
    }
}
