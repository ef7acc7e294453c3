/*
 * Code-behind for the temperature settings control. When an IDevice arrives as DataContext, it is
 * stored and any unset correction increments are set to 1. Each spin of the outside or transformer
 * correction spinner sends one increase or decrease device action.
 */
using System.Windows;
using System.Windows.Controls;
using LanvaVo.Device;
using Xceed.Wpf.Toolkit;

namespace LanvaVo.View.Parameters
{
	public partial class Temperatures : UserControl
	{
		private IDevice _device;

		public Temperatures()
		{
			InitializeComponent();
			DataContextChanged += OnDataContextChanged;
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var device = DataContext as IDevice;
			if (device != null)
			{
				_device = device;
				if (_device.Temperatures != null)
				{
					// The ?? fills only increments that are null, so a stored value such as 0.5
					// stays; when Temperatures is null, nothing is set.
					_device.Temperatures.InsideCorrectionIncrement = _device.Temperatures.InsideCorrectionIncrement ?? 1;
					_device.Temperatures.OutsideCorrectionIncrement = _device.Temperatures.OutsideCorrectionIncrement ?? 1;
					_device.Temperatures.TransformerCorrectionIncrement = _device.Temperatures.TransformerCorrectionIncrement ?? 1;
				}
			}
		}

        private async void TemperaturesOutsideCorrection_Spinned(object sender, SpinEventArgs e)
        {
            await _device.ExecuteAsync(e.Direction == SpinDirection.Increase
                ? DeviceAction.IncreaseOutsideTemperatureCorrection
                : DeviceAction.DecreaseOutsideTemperatureCorrection);
        }

        private async void TemperaturesTransformerCorrection_Spinned(object sender, SpinEventArgs e)
        {
            await _device.ExecuteAsync(e.Direction == SpinDirection.Increase
                ? DeviceAction.IncreaseTransformerTemperatureCorrection 
                : DeviceAction.DecreaseTransformerTemperatureCorrection);
        }
    }
}
