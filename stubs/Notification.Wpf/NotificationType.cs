// Stand-in for Notification.Wpf's NotificationType.
namespace Notification.Wpf
{
    public enum NotificationType
    {
        Information
    }
}
