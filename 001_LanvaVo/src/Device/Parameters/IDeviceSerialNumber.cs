/*
 * Serial number parts with a format chosen from a list; Text has no setter and is exposed beside
 * ToString.
 */
using System;
using System.Collections.Generic;

namespace LanvaVo.Device.Parameters
{
    /// <summary>
    /// Pobiera i ustawia numer seryjny zgrzewarki.
    /// </summary>
    public interface IDeviceSerialNumber
    {
        int Number { get; set; }
        DateTime ManufactureDate { get; set; }
        int ManufactureYear { get; set; }
        string Format { get; set; }
        IEnumerable<string> FormatList { get; set; }
        string Text { get; }

        /// <summary>
        /// Redeclared so the string form is named in the contract, although every object already
        /// has ToString.
        /// </summary>
        string ToString();
    }
}
