using System.Collections.Generic;

namespace LanvaVo.Device
{
    /// <summary>
    /// Length is expected to be one of the keys of LengthList, whose values are the display texts.
    /// </summary>
    public interface ICables
    {
        /// <summary>
        /// Wybór długości kabli [1m, 2m, 3m, 5m]
        /// </summary>
        double Length { get; set; }
        /// <summary>
        /// Lista dostępnych opcji długości kabli do montażu - 1m, 2m, 3m, 5m
        /// </summary>
        IDictionary<double, string> LengthList { get; set; }
    }
}
