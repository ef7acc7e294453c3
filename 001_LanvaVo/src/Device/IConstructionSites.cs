using System.Collections.Generic;
using LanvaVo.Device.Parameters;

namespace LanvaVo.Device
{
    /// <summary>
    /// Pobiera i ustawia dane o budowach wybranych ze zgrzewarki.
    /// </summary>
    public interface IConstructionSites : IList<IConstructionSite>
    {
        /// <summary>
        /// Null means the device does not report this option.
        /// </summary>
        bool? ConstructionSiteSelection { get; set; }
        bool? ConstructionSiteBadge { get; set; }
    }
}
