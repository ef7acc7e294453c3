/*
 * Read-only welding kit record: identity, supported diameter range, optional calibration dates and
 * a non-generic component sequence whose items callers must cast.
 */
using System;
using System.Collections;

namespace LanvaVo.Device.Parameters
{
    /// <summary>
    /// Informacje o złączu zgrzewarki.
    /// </summary>
    public interface IWeldingKit
    {
        string Name { get; } 
        string SerialNumber { get; } 
        int ManufactureYear { get; } 
        int DiameterMin { get; }
        int DiameterMax { get; }
        DateTime? CalibrationDate { get; }
        DateTime? CalibrationValidityDate { get; }

        IEnumerable Components { get; }
    }
}
