// Stand-in for Xceed.Wpf.Toolkit.WindowStartupLocation.
namespace Xceed.Wpf.Toolkit
{
    public enum WindowStartupLocation
    {
        Center
    }
}
