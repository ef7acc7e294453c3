using System.Collections.Generic;

namespace LanvaVo.Device
{
    /// <summary>
    /// Filter holds a key of FilterList, where 0 means the filter is off.
    /// </summary>
    public interface IPowerFilter
    {
        /// <summary>
        /// Filtr sieci, dostępne opcje to:
        /// 0 - Wyłączony
        /// 1 - 2%
        /// 2 - 5%
        /// 3 - 10%
        /// </summary>
        int Filter { get; set; }

        /// <summary>
        /// Pobiera i ustawia listę dostępnych filtrów sieci.
        /// </summary>
        IDictionary<int, string> FilterList { get; set; }
    }
}
