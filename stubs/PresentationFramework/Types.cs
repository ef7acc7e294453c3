// Stand-in for PresentationFramework under Mono (tests only): the base of LanvaVo.App, whose static data folder the services read,
// the base and grid of TekstyPage, whose opened texts the firmware update file carries, and the converters' interface.
namespace System.Windows
{
    public class StartupEventArgs : EventArgs { }

    public class Application
    {
        protected virtual void OnStartup(StartupEventArgs e) { }
    }
}

namespace System.Windows.Controls
{
    public class UserControl { }

    public class DataGrid { }
}

namespace System.Windows.Markup
{
    public interface IStyleConnector
    {
        void Connect(int connectionId, object target);
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, Globalization.CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
    }
}
