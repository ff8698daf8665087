// Stands in for DorneBex.Mvvm.Notification.BlockingUserNotification of the maker's MVVM library: a user notification the caller awaits until it is answered.
using System.Threading.Tasks;

namespace DorneBex.Mvvm.Notification
{
    public class BlockingUserNotification : UserNotification
    {
        public BlockingUserNotification(string message, string caption, NotificationSeverity severity = NotificationSeverity.Normal, NotificationPriority priority = NotificationPriority.High)
            : base(message, caption, severity, priority)
        {
        }

        public static Task<BlockingUserNotification> Show(string message, string caption = "", NotificationSeverity severity = NotificationSeverity.Normal, NotificationPriority priority = NotificationPriority.High, params NotificationAction[] actions)
            => Task.FromResult(Post(new BlockingUserNotification(message, caption, severity, priority), actions));

        public static Task<BlockingUserNotification> Show(string message, string caption, params NotificationAction[] actions)
            => Show(message, caption, NotificationSeverity.Normal, NotificationPriority.High, actions);

        public static Task<BlockingUserNotification> ShowError(string message, string caption = "", params NotificationAction[] actions)
            => Show(message, caption, NotificationSeverity.Error, NotificationPriority.High, actions);

        public static Task<BlockingUserNotification> ShowWarning(string message, string caption = "", params NotificationAction[] actions)
            => Show(message, caption, NotificationSeverity.Warning, NotificationPriority.High, actions);

        public static Task<BlockingUserNotification> ShowNormal(string message, string caption = "", params NotificationAction[] actions)
            => Show(message, caption, NotificationSeverity.Normal, NotificationPriority.High, actions);
    }
}
