using System;

namespace LanvaVo.Device.Parameters
{
    /// <summary>
    /// Informacje o kalibracji zgrzewarki.
    /// </summary>
    public interface IDeviceCalibrationDates
    {
        /// <summary>
        /// Nullable because a device may have no calibration recorded.
        /// </summary>
        DateTime? Date { get; set; }
        DateTime? ValidityDate { get; set; }
        bool? WeldAfterCalibration { get; set; }
    }
}
