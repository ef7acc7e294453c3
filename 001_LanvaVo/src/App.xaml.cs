using System;
using System.IO;
using System.Windows;

using LanvaVo.MVVM;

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
            new Bootstrapper().Run();
        }
    }
}
