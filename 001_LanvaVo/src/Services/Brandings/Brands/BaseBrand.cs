/*
 * Shared implementation behind every brand: it stores the company information, common settings,
 * device access manager and the set of recognised device brands, and answers language, name and
 * device queries from them. BrandInfo and BrandSettings are explicit interface members, reachable
 * only through an IBrandType reference.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using LanvaVo.Device.Parameters;
using LanvaVo.Services.Brandings.DevicesAccess;
namespace LanvaVo.Services.Brandings.Brands
{
    public abstract class BaseBrand : IBrandType
    {
        protected readonly HashSet<DeviceBrand> accessibleDevices;
        protected readonly BrandCommonSettings brandCommonSettings;
        protected readonly IDeviceAccessManager deviceAccessManager;
        protected readonly BrandCommonInformation brandCommonInformation;

        BrandCommonInformation IBrandType.BrandInfo => brandCommonInformation;
        BrandCommonSettings IBrandType.BrandSettings => brandCommonSettings;

        public BaseBrand(BrandCommonInformation brandCommonInformation, BrandCommonSettings brandCommonSettings, IEnumerable<DeviceBrand> accessibleDevicess, IDeviceAccessManager deviceAccessManager)
        {
            // Copying into a HashSet drops duplicate device brands and makes IsKnownDevice a hash
            // lookup; a null sequence throws here, before the null checks below.
            accessibleDevices = new HashSet<DeviceBrand>(accessibleDevicess);

            this.brandCommonInformation = brandCommonInformation ?? throw new ArgumentNullException(nameof(brandCommonInformation));
            this.brandCommonSettings = brandCommonSettings ?? throw new ArgumentNullException(nameof(brandCommonSettings));
            // Unlike the two fields above, a null access manager is accepted and is what
            // DeviceAcces then returns.
            this.deviceAccessManager = deviceAccessManager;
        }

        public string GetLang()
        {
            return brandCommonSettings.Lang;
        }
        /// <summary>
        /// Gives the brand's Name, e.g. "Ixnoro" for the brand built by IxnoroBrandBuilder.
        /// </summary>
        public override string ToString()
        {
            return brandCommonInformation.Name;
        }

        public bool IsKnownDevice(DeviceBrand deviceBrand)
        {
            return accessibleDevices.Contains(deviceBrand);
        }

        public IDeviceAccessManager DeviceAcces()
        {
            return deviceAccessManager;
        }
    }
}
