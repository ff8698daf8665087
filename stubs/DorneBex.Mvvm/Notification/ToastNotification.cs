// Stands in for DorneBex.Mvvm.Notification.ToastNotification of the maker's MVVM library: a passing notice that needs no answer.
using System.Threading.Tasks;

namespace DorneBex.Mvvm.Notification
{
    public class ToastNotification : Notification
    {
        public ToastNotification(string message, string caption, NotificationSeverity severity)
            : base(message, caption, severity)
        {
        }

        public override void Send() => NotificationHub.Send(this);

        public static ToastNotification Send(string message, string caption = "", NotificationSeverity severity = NotificationSeverity.Normal)
        {
            var notification = new ToastNotification(message, caption, severity);
            notification.Send();
            return notification;
        }

        public static ToastNotification SendError(string message, string caption = "") => Send(message, caption, NotificationSeverity.Error);

        public static ToastNotification SendWarning(string message, string caption = "") => Send(message, caption, NotificationSeverity.Warning);

        public static ToastNotification SendSuccess(string message, string caption = "") => Send(message, caption, NotificationSeverity.Success);

        public static Task<ToastNotification> Show(string message, string caption = "", NotificationSeverity severity = NotificationSeverity.Normal) => Task.FromResult(Send(message, caption, severity));

        public static Task<ToastNotification> ShowError(string message, string caption = "") => Show(message, caption, NotificationSeverity.Error);

        public static Task<ToastNotification> ShowWarning(string message, string caption = "") => Show(message, caption, NotificationSeverity.Warning);

        public static Task<ToastNotification> ShowSuccess(string message, string title = "") => Show(message, title, NotificationSeverity.Success);
    }
}
