using System.Windows.Input;

namespace Mvvm.Overlay.Notification
{
    /// <summary>
    /// Offers a command as a button of a user notification.
    /// </summary>
    public static class CommandNotificationExtensions
    {
        public static UserNotificationAction ToNotificationAction(this ICommand command, string actionMessage)
            => UserNotificationAction.ForCommand(command, actionMessage);
    }
}
