/*
 * Short notices for the toast panel. Each static helper builds a ToastNotification with a fixed
 * severity and hands it to NotificationHub through the instance Send. It then returns the toast,
 * so the caller can later change its text or dismiss it.
 */
namespace Mvvm.Overlay.Notification
{
    /// <summary>
    /// A short notice shown in the toast panel; it asks nothing of the user.
    /// </summary>
    public class ToastNotification : Notification
    {
        public ToastNotification(string message, string caption, NotificationSeverity severity)
            : base(message, caption, severity)
        {
        }

        public override void Send()
        {
            NotificationHub.Send(this);
        }

        /// <summary>
        /// Delivery is synchronous: NotificationHub invokes the ToastNotificationRequest
        /// subscribers before this returns. With no subscriber, the toast is still returned, but
        /// nothing shows it.
        /// </summary>
        public static ToastNotification Send(string message, string caption, NotificationSeverity severity)
        {
            var notification = new ToastNotification(message, caption, severity);
            notification.Send();
            return notification;
        }

        public static ToastNotification SendError(string message, string caption)
        {
            return Send(message, caption, NotificationSeverity.Error);
        }

        public static ToastNotification SendWarning(string message, string caption)
        {
            return Send(message, caption, NotificationSeverity.Warning);
        }

        public static ToastNotification SendSuccess(string message, string caption)
        {
            return Send(message, caption, NotificationSeverity.Success);
        }

        public static ToastNotification SendNormal(string message, string caption)
        {
            return Send(message, caption, NotificationSeverity.Normal);
        }
    }
}
