// Stand-in for Notification.Wpf's notification manager: shows content in the NotificationArea of the given name.
using System;
using System.Windows;
using System.Windows.Threading;
using Notification.Wpf.Controls;

namespace Notification.Wpf
{
    public interface INotificationManager
    {
        void Show(object content, string areaName, TimeSpan expirationTime);
    }

    public class NotificationManager : INotificationManager
    {
        private readonly Dispatcher _dispatcher;

        /// <summary>
        /// Without a dispatcher the application's dispatcher is used.
        /// </summary>
        public NotificationManager(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Shows the content in the area of that name until the expiration time passes or it is closed.
        /// </summary>
        public void Show(object content, string areaName, TimeSpan expirationTime)
        {
            var dispatcher = _dispatcher ?? Application.Current.Dispatcher;
            dispatcher.BeginInvoke(new Action(() =>
            {
                NotificationArea.Find(areaName)?.Show((NotificationContent)content, expirationTime);
            }));
        }
    }
}
