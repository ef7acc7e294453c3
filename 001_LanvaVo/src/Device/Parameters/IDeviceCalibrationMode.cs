/*
 * Calibration mode switch with a read-only availability flag and its own actuator reference.
 */
namespace LanvaVo.Device.Parameters
{
    public interface IDeviceCalibrationMode
    {
        bool Activated { get; set; }
        bool IsEnabled { get; }

        IHydraulicActuator HydraulicActuator { get; set; }
    }
}
