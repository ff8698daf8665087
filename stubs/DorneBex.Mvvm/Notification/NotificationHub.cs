// Stands in for DorneBex.Mvvm.Notification.NotificationHub of the maker's MVVM library: raises the user and toast notifications and puts user notifications on screen.
using System;
using System.Threading;

namespace DorneBex.Mvvm.Notification
{
    public static class NotificationHub
    {
        private static int _visibleUserNotifications;

        public static event EventHandler<NotificationEventArgs<UserNotification>>? UserNotificationRequest;

        public static event EventHandler<NotificationEventArgs<ToastNotification>>? ToastNotificationRequest;

        /// <summary>True while a sent user notification waits for its answer.</summary>
        public static bool IsUserNotificationVisible => Volatile.Read(ref _visibleUserNotifications) > 0;

        internal static void Send(UserNotification notification)
        {
            Interlocked.Increment(ref _visibleUserNotifications);
            EventHandler? once = null;
            once = (_, _) =>
            {
                notification.Completed -= once;
                Interlocked.Decrement(ref _visibleUserNotifications);
            };
            notification.Completed += once;
            UserNotificationRequest?.Invoke(notification, new NotificationEventArgs<UserNotification>(notification));
            if (ScreenChangerHub.HasHost) _ = ScreenChangerHub.RequestShow(new ScreenRequest(new UserNotificationMessage(notification), ScreenRequestType.UserInterface), raiseFailure: false);
        }

        internal static void Send(ToastNotification notification)
            => ToastNotificationRequest?.Invoke(notification, new NotificationEventArgs<ToastNotification>(notification));
    }
}
