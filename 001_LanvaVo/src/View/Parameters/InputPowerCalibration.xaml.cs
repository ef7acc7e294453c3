/*
 * Code-behind for the input power calibration control: it keeps the IDevice from its DataContext
 * and maps each spin of the input-voltage correction spinner to an increase or decrease action,
 * one device call per spin.
 */
using System.Windows;
using System.Windows.Controls;
using LanvaVo.Device;
using Xceed.Wpf.Toolkit;

namespace LanvaVo.View.Parameters
{
	public partial class InputPowerCalibration : UserControl
	{
		private IDevice _device;

		public InputPowerCalibration()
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
			}
		}
		
		private async void InputVoltageCorrection_Spinned(object sender, SpinEventArgs e)
		{
			await _device.ExecuteAsync(e.Direction == SpinDirection.Increase
				? DeviceAction.IncreaseInputVoltageCorrection
				: DeviceAction.DecreaseInputVoltageCorrection);
		}
	}
}
