/*
 * Static access point for application-wide values: the device connection, fetched from the service
 * locator on every read, a version string, the current user's identifier, and one USB tracking
 * object created the first time the class is used.
 */
using System.Reflection;
using System.Deployment.Application;

using Microsoft.Practices.ServiceLocation;

using LanvaVo.MVVM;

namespace LanvaVo.Services
{
    public static class ResolveService
    {
        static ResolveService()
        {
            // Because this runs in the static constructor, the first use of ResolveService also
            // builds the USB object, which itself needs the service locator.
            USB = new USBDeviceFabric();
        }
        public static DeviceConnection UHENConnection => ServiceLocator.Current.GetInstance<DeviceConnection>();
        public static string ApplicationVersion
        {
            get
            {
                string appVersion = "";
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    appVersion += ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
                }
                else
                {
                    appVersion += Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }
                appVersion += "-r";
                return appVersion;
            }
        }
        public static string ServiceTag => AccessControl.Current.UserUuid;
        public static USBDeviceFabric USB { get; set; }
    }
}
