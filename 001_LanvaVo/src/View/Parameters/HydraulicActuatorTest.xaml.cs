/*
 * Code-behind for the actuator test control: it keeps the IDevice from its DataContext and sends
 * the ActuatorTestStart device action each time the start handler runs.
 */
using System.Windows;
using System.Windows.Controls;
using LanvaVo.Device;

namespace LanvaVo.View.Parameters
{
    public partial class HydraulicActuatorTest : UserControl
    {
		private IDevice _device;

        public HydraulicActuatorTest()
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

		private async void ActuatorTestStart(object sender, RoutedEventArgs e)
        {
			await _device.ExecuteAsync(DeviceAction.ActuatorTestStart);
        }
    }
}
