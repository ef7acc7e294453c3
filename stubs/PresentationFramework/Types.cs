// Stand-in for PresentationFramework under Mono (tests only): the base of LanvaVo.App, whose static data folder the services read.
namespace System.Windows
{
    public class StartupEventArgs : EventArgs { }

    public class Application
    {
        protected virtual void OnStartup(StartupEventArgs e) { }
    }
}
