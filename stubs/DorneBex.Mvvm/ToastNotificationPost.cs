// Stands in for DorneBex.Core.ToastNotificationPost of the maker's libraries (every 016 caller imports DorneBex.Core): fire-and-forget toast sending.
using DorneBex.Mvvm.Notification;

namespace DorneBex.Core
{
    public static class ToastNotificationPost
    {
        public static void Send(string message, string caption = "", NotificationSeverity severity = NotificationSeverity.Normal) => ToastNotification.Send(message, caption, severity);

        public static void SendError(string message, string caption = "") => ToastNotification.SendError(message, caption);

        public static void SendWarning(string message, string caption = "") => ToastNotification.SendWarning(message, caption);

        public static void SendSuccess(string message, string caption = "") => ToastNotification.SendSuccess(message, caption);
    }
}
