using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;

using LanvaVo.MVVM;
using LanvaVo.Properties;

namespace LanvaVo
{
    /// <summary>
    /// The application: runs the Prism bootstrapper, which builds and shows the shell.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Per-user data folder (ticket files, activity files and the <c>cache</c> folder of downloaded data).
        /// </summary>
        public static string LocalApplicationDataDirectory { get; } = CreateDataDirectory();

        private static string CreateDataDirectory()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LanvaVo");
            Directory.CreateDirectory(Path.Combine(path, "cache"));
            return path;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The language chosen in the main menu (saved before the restart) and the brand's
            // date and time formats for it.
            CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo(Settings.Default.Language);
            CultureInfo.DefaultThreadCurrentCulture = Thread.CurrentThread.CurrentCulture =
                Branding.Current.BrandSettings.CustomCultureInfo.GetCustomCultureInfoForUILang(Settings.Default.Language);
            new Bootstrapper().Run();
        }
    }
}
