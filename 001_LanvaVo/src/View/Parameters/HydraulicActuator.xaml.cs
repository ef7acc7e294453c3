/*
 * Code-behind for the hydraulic actuator controls: two toggle buttons slide the actuator forth or
 * back, unchecking either one sends stop, and a spinner adjusts pressure correction. Toggle
 * commands run one at a time. Each click builds an unstarted task, records it as the next one,
 * waits for the running command, and starts its own task only if no later click has replaced it.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using LanvaVo.Device;
using Xceed.Wpf.Toolkit;

namespace LanvaVo.View.Parameters
{
	public partial class HydraulicActuator : UserControl
	{
		private IDevice _device;

		/// <summary>
		/// Started in the constructor, so the first click's await finishes at once.
		/// </summary>
		private Task _currentToggleTask = new Task(() => {});
		private Task _nextToggleTask;

		public HydraulicActuator()
		{
			InitializeComponent();
			DataContextChanged += OnDataContextChanged;
			
			_currentToggleTask.Start();
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var device = DataContext as IDevice;
			if (device != null)
			{
				_device = device;
			}
		}

		private async void ActuatorSlideForthClick(object sender, RoutedEventArgs e)
		{
			Task next;
			
			if (ActuatorSlideForthButton.IsChecked == true)
			{
				// Keeps at most one direction button checked.
				ActuatorSlideBackButton.IsChecked = false;
				next = new Task(() => _device.Execute(DeviceAction.ActuatorSlideForth));
			}
			else
			{
				next = new Task(() => _device.Execute(DeviceAction.ActuatorSlideStop));
			}

			_nextToggleTask = next;

			try
			{
				await _currentToggleTask;
			}
			catch
			{
				// The previous command failed; later commands must still be sent.
			}

			// With three clicks during one running command, only the third click's task starts
			// after that command ends, and the first two are dropped.
			if (_nextToggleTask.Equals(next))
			{
				_currentToggleTask = _nextToggleTask;
				_currentToggleTask.Start();
			}
		}

		private async void ActuatorSlideBackClicked(object sender, RoutedEventArgs e)
		{
			Task next;

			if (ActuatorSlideBackButton.IsChecked == true)
			{
				ActuatorSlideForthButton.IsChecked = false;
				next = new Task(() => _device.Execute(DeviceAction.ActuatorSlideBack));
			}
			else
			{
				next = new Task(() => _device.Execute(DeviceAction.ActuatorSlideStop));
			}

			_nextToggleTask = next;

			try
			{
				await _currentToggleTask;
			}
			catch
			{
				// The previous command failed; later commands must still be sent.
			}

			if (_nextToggleTask.Equals(next))
			{
				_currentToggleTask = _nextToggleTask;
				_currentToggleTask.Start();
			}
		}

		private async void PressureCorrection_Spinned(object sender, SpinEventArgs e)
		{
			await _device.ExecuteAsync(e.Direction == SpinDirection.Increase
				? DeviceAction.IncreasePressureCorrection
				: DeviceAction.DecreasePressureCorrection);
		}
	}
}
