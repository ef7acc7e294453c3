// Stand-in for Notification.Wpf's NotificationContent: the text, kind and up to two buttons of a notification.
using System;

namespace Notification.Wpf
{
    public class NotificationContent
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public NotificationType Type { get; set; }

        public object LeftButtonContent { get; set; }

        public Action LeftButtonAction { get; set; }

        public object RightButtonContent { get; set; }

        public Action RightButtonAction { get; set; }

        /// <summary>
        /// Whether clicking the notification closes it.
        /// </summary>
        public bool CloseOnClick { get; set; } = true;
    }
}
