/*
 * Code-behind for the welding power calibration control: it keeps the IDevice from its DataContext
 * and maps spins of the welding voltage and current correction spinners to increase or decrease
 * device actions. It also sends a device action whenever the requested voltage changes.
 */
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using LanvaVo.Device;
using MessageBox = System.Windows.MessageBox;

namespace LanvaVo.View.Parameters
{
	public partial class WeldingPowerCalibration : UserControl
	{
		private IDevice _device;

		public WeldingPowerCalibration()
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

		private async void WeldingVoltageCorrection_Spinned(object sender, SpinEventArgs e)
		{
			await _device.ExecuteAsync(e.Direction == SpinDirection.Increase
				? DeviceAction.IncreaseWeldingVoltageCorrection
				: DeviceAction.DecreaseWeldingVoltageCorrection);
		}

		private async void WeldingCurrentCorrection_Spinned(object sender, SpinEventArgs e)
		{
			await _device.ExecuteAsync(e.Direction == SpinDirection.Increase
				? DeviceAction.IncreaseWeldingCurrentCorrection
				: DeviceAction.DecreaseWeldingCurrentCorrection);
		}

		/// <summary>
		/// The new value is not passed along; each change of the control sends one
		/// SetRequestedWeldingVoltage action.
		/// </summary>
		private async void RequestedVoltage_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			await _device.ExecuteAsync(DeviceAction.SetRequestedWeldingVoltage);
		}
	}
}
