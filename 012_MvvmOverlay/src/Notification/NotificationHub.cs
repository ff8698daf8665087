using System;
using Mvvm.Overlay.ViewModels;

namespace Mvvm.Overlay.Notification
{
    /// <summary>
    /// Static relay between notifications and the views that show them: user notifications go to
    /// the modal overlay, toasts to the toast panel.
    /// </summary>
    public static class NotificationHub
    {
        public static event EventHandler<NotificationEventArgs<UserNotification>> UserNotificationRequest;

        public static event EventHandler<NotificationEventArgs<ToastNotification>> ToastNotificationRequest;

        /// <summary>
        /// True while the modal overlay shows a user notification.
        /// </summary>
        public static bool IsUserNotificationVisible
        {
            get { return UserNotificationViewModel.IsNotificationVisible; }
        }

        internal static void Send(UserNotification notification)
        {
            UserNotificationRequest?.Invoke(notification, new NotificationEventArgs<UserNotification>(notification));
        }

        internal static void Send(ToastNotification notification)
        {
            ToastNotificationRequest?.Invoke(notification, new NotificationEventArgs<ToastNotification>(notification));
        }
    }
}
