using System;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;

namespace Mvvm.Overlay.Notification
{
    /// <summary>
    /// One button of a user notification: the text shown and the command run when it is chosen.
    /// </summary>
    public class UserNotificationAction
    {
        public UserNotificationAction(ICommand action, string actionMessage)
        {
            Action = action;
            ActionMessage = actionMessage;
        }

        public ICommand Action { get; private set; }

        public string ActionMessage { get; private set; }

        public static UserNotificationAction ForAction(Action action, string actionMessage)
        {
            // The command keeps the delegate alive; callers usually pass a closure nothing else holds.
            return new UserNotificationAction(new RelayCommand(action, true), actionMessage);
        }

        public static UserNotificationAction ForCommand(ICommand command, string actionMessage)
        {
            return new UserNotificationAction(command, actionMessage);
        }

        /// <summary>
        /// A button that only closes the notification.
        /// </summary>
        public static UserNotificationAction NoOp(string actionMessage = "Ok")
        {
            return ForAction(() => { }, actionMessage);
        }
    }
}
