using Notification.Wpf;

namespace LanvaVo.View
{
    /// <summary>
    /// Notification that a newer firmware is available for the connected welder, with buttons
    /// leading to the programmer and welds pages.
    /// </summary>
    public class VersionNotificationContent : NotificationContent
    {
    }
}
