using System.Collections.Generic;

namespace LanvaVo.Device
{
    /// <summary>
    /// Obiekt zmiany napięcia przy zgrzewaniu.
    /// </summary>
    public interface IPowerSettings
    {
        /// <summary>
        /// Pobiera i ustawia wartość zadaną napięcia podczas zgrzewania.
        /// Na podstawie zadanej wartości napięcia jest dostosowane natężenie z zachowaniem mocy grzania zgrzewarki.
        /// </summary>
        double RequestedVoltage { get; set; }

        /// <summary>
        /// Pobiera i ustawia wartość kolejki szybkości zmiany napięcia w zaprogramowanych przedziałach czasowych.
        /// </summary>
        int RequestedVoltageCorrectionQueue { get; set; }

        /// <summary>
        /// Pobiera i ustawia wartość szybkości zmiany napięcia (obocnie używane wartości to: 3V, 6V i 9V).
        /// </summary>
        byte VoltageControlSpeed { get; set; }

        /// <summary>
        /// Pobiera i ustawia listę szybkości zmian napięcia.
        /// </summary>
        IDictionary<byte, string> VoltageControlSpeedList { get; set; }
    }
}
