// Stand-in for Notification.Wpf.Constants.NotificationConstants: settings every notification area uses.
namespace Notification.Wpf.Constants
{
    public static class NotificationConstants
    {
        public static double MaxWidth { get; set; } = 350;
    }
}
