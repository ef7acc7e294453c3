/*
 * Concrete brand type that adds nothing to BaseBrand; the constructor passes all four arguments
 * straight through, so null checks and duplicate removal happen in the base class.
 */
using System.Collections.Generic;

using LanvaVo.Device.Parameters;
using LanvaVo.Services.Brandings.DevicesAccess;

namespace LanvaVo.Services.Brandings.Brands
{
    /// <summary>
    /// The Torlenia brand, using the base behaviour unchanged.
    /// </summary>
    public class TorleniaBrand : BaseBrand
    {
        /// <summary>
        /// Every brand query is answered by BaseBrand from these arguments.
        /// </summary>
        public TorleniaBrand(BrandCommonInformation brandCommonInformation, BrandCommonSettings brandCommonSettings, IEnumerable<DeviceBrand> accessibleDevicess, IDeviceAccessManager deviceAccessManager) : base(brandCommonInformation, brandCommonSettings, accessibleDevicess, deviceAccessManager)
        {
        }
    }
}
