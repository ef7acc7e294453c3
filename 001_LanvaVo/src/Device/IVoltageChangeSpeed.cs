using System.Collections.Generic;

namespace LanvaVo.Device
{
    /// <summary>
    /// Speed is expected to be a key of SpeedList.
    /// </summary>
    public interface IVoltageChangeSpeed
    {
        /// <summary>
        /// Pobiera i ustawia szybkość zmiany napięcia podczas zgrzewania.
        /// </summary>
        int Speed { get; set; }
        /// <summary>
        /// Pobiera i ustawia listę szybkości zmian napięcia.
        /// </summary>
        IDictionary<int, string> SpeedList { get; set; }
    }
}
