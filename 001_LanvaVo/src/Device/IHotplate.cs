using System.Collections.Generic;

namespace LanvaVo.Device
{
    /// <summary>
    /// Temperature and Power are measured values. The correction, queue and maximum are settings
    /// written to the device.
    /// </summary>
    public interface IHotplate
    {
        /// <summary>
        /// Pobiera zmierzoną temperaturę płyty grzejnej.
        /// </summary>
        double Temperature { get; set; }
        /// <summary>
        /// Pobiera i ustawia wartość, o którą ma zostać skorygowana temperatura płyty grzejnej.
        /// </summary>
        double TemperatureCorrection { get; set; }
        /// <summary>
        /// Pobiera i ustawia maksymalną temperaturę płyty grzejnej.
        /// </summary>
        int MaxTemperature { get; set; }
        /// <summary>
        /// Pobiera i ustawia możliwe maksymalne temperatury płyty grzejnej.
        /// </summary>
        IDictionary<int, string> MaxTemperatureList { get; set; }
        /// <summary>
        /// Pobiera i ustawia wartość kolejki temperatury (odpowiednik stref).
        /// </summary>
        int TemperatureCorrectionQueue { get; set; }
        /// <summary>
        /// Pobiera moc załączenia płyty grzejnej.
        /// </summary>
        double Power { get; set; }
    }
}
