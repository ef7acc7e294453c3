using System.Windows.Controls;
using LanvaVo.Device;

namespace LanvaVo.View.Parameters
{
  /// <summary>
  /// Interaction logic for BatteryCalibration.xaml
  /// </summary>
  public partial class BatteryCalibration : UserControl
  {
    private IDevice _device;

    public BatteryCalibration()
    {
      InitializeComponent();

      DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      // A DataContext that is not an IDevice leaves the previous device in place.
      if (DataContext is IDevice device)
        _device = device;
    }

    /// <summary>
    /// Each spin step sends one correction command to the device. Decrease maps to the battery voltage
    /// decrease action and increase to the increase action.
    /// </summary>
    private async void InputVoltageCorrection_Spinned(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
    {
      await _device.ExecuteAsync(e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Decrease
        ? DeviceAction.DecreaseBatteryVoltageCorrection
        : DeviceAction.IncreaseBatteryVoltageCorrection);
    }
  }
}
