// Stand-in for Notification.Wpf's notification manager: shows content in the NotificationArea of the given name.
using System;
using System.Windows;
using System.Windows.Threading;
using Notification.Wpf.Controls;

namespace Notification.Wpf
{
    public interface INotificationManager
    {
        void Show(object content, string areaName = "", TimeSpan? expirationTime = null);
    }

    public class NotificationManager : INotificationManager
    {
        private readonly Dispatcher _dispatcher;

        /// <summary>
        /// Without a dispatcher the application's dispatcher is used.
        /// </summary>
        public NotificationManager(Dispatcher dispatcher = null)
        {
            _dispatcher = dispatcher;
        }

        /// <summary>
        /// Shows the content in the area of that name (or the first area when no name is given)
        /// until the expiration time passes or it is closed; five seconds when no time is given.
        /// </summary>
        public void Show(object content, string areaName = "", TimeSpan? expirationTime = null)
        {
            var dispatcher = _dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            dispatcher.BeginInvoke(new Action(() =>
            {
                NotificationArea.Find(areaName)?.Show(content, expirationTime ?? TimeSpan.FromSeconds(5));
            }));
        }
    }
}
