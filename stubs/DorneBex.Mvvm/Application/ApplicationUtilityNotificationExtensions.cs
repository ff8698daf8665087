// Stands in for the maker's MVVM library's notification helpers on ApplicationUtility (DorneBex.Mvvm): an OK/Cancel question to the user.
using System.Threading;
using System.Threading.Tasks;
using DorneBex.Mvvm.Notification;

namespace DorneBex.Mvvm
{
    public static class ApplicationUtilityNotificationExtensions
    {
        /// <summary>
        /// Shows the message until the user answers; true for OK, false for Cancel or when the token is cancelled first.
        /// </summary>
        public static async Task<bool> ShowOkCancelNotification(this ApplicationUtility utility, string caption, string message, NotificationType type,
            NotificationPriority priority = default, CancellationToken cancellationToken = default)
        {
            var ok = false;
            var notification = await BlockingUserNotification.Show(message, caption,
                type == NotificationType.Error ? NotificationSeverity.Error : NotificationSeverity.Warning, priority,
                NotificationAction.ForAction(() => ok = true, "OK", isDefault: true), NotificationAction.NoOp("Cancel")).ConfigureAwait(false);
            var answered = notification.WaitForAnswer();
            await Task.WhenAny(answered, Task.Delay(Timeout.Infinite, cancellationToken)).ConfigureAwait(false);
            return ok;
        }
    }
}
