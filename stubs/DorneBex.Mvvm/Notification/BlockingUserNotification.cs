// Stands in for DorneBex.Mvvm.Notification.BlockingUserNotification of the maker's MVVM library: a user notification the caller awaits until it is answered.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DorneBex.Mvvm.Notification
{
    public class BlockingUserNotification : UserNotification
    {
        public BlockingUserNotification(string message, string caption, NotificationSeverity severity = NotificationSeverity.Normal, NotificationPriority priority = NotificationPriority.High)
            : base(message, caption, severity, priority)
        {
        }

        /// <summary>The text of a check box shown with the notification; none when null.</summary>
        public string? CheckBoxMessage { get; init; }

        /// <summary>Whether the user ticked the check box; set by the view.</summary>
        public bool CheckBoxIsChecked { get; set; }

        public void SetUserActions(params NotificationAction[] actions) => SetUserActions((IEnumerable<NotificationAction>)actions);

        /// <summary>Sends the notification (with a single "Ok" when it has no actions) and completes when it is answered or dismissed.</summary>
        public async Task Show()
        {
            if (Actions.Count == 0) SetUserActions(NotificationAction.NoOp());
            Send();
            await WaitForAnswer().ConfigureAwait(false);
        }

        public static Task<BlockingUserNotification> ShowWarning(string message, string caption, NotificationPriority priority, params NotificationAction[] actions)
            => Show(message, caption, NotificationSeverity.Warning, priority, actions);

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
