/*
 * Code-behind for a hot-plate calibration control: it keeps the IDevice from its DataContext and
 * turns each spin of the temperature-correction spinner into one increase or decrease device
 * action.
 */
using System.Windows;
using System.Windows.Controls;
using LanvaVo.Device;
using Xceed.Wpf.Toolkit;
using MessageBox = System.Windows.MessageBox;

namespace LanvaVo.View.Parameters
{
	public partial class HotplateCalibration : UserControl
	{
		private IDevice _device;

		public HotplateCalibration()
		{
			InitializeComponent();
			DataContextChanged += OnDataContextChanged;
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var device = DataContext as IDevice;
			// A DataContext that is not an IDevice leaves the previously stored device in place.
			if (device != null)
			{
				_device = device;
			}
		}
		
		private async void HotPlateTempCorrection_Spinned(object sender, SpinEventArgs e)
		{
			await _device.ExecuteAsync(e.Direction == SpinDirection.Increase
				? DeviceAction.IncreaseHotPlateTemperatureCorrection
				: DeviceAction.DecreaseHotPlateTemperatureCorrection);
		}
	}
}
