// Stands in for DorneBex.Mvvm.Notification.NotificationAction of the maker's MVVM library: a button on a user notification.
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;

namespace DorneBex.Mvvm.Notification
{
    public class NotificationAction
    {
        public NotificationAction(ICommand command, string actionMessage, bool isDefault = false, bool isPrimary = false)
        {
            Command = command ?? throw new ArgumentNullException(nameof(command));
            ActionMessage = actionMessage;
            IsDefault = isDefault;
            IsPrimary = isPrimary;
        }

        public ICommand Command { get; }

        public string ActionMessage { get; }

        public bool IsDefault { get; }

        public bool IsPrimary { get; }

        /// <summary>True when finishing the action also closes its notification without it being counted as the answer.</summary>
        public bool AbortNotificationOnCompletion { get; private init; }

        public static NotificationAction ForAction(Action action, string actionMessage, bool isDefault = false, bool isPrimary = false, bool abortNotificationOnCompletion = false)
            => new(new RelayCommand(action), actionMessage, isDefault, isPrimary) { AbortNotificationOnCompletion = abortNotificationOnCompletion };

        public static NotificationAction ForAction(Func<Task> action, string actionMessage, bool isDefault = false, bool isPrimary = false, bool abortNotificationOnCompletion = false)
            => new(new AsyncRelayCommand(action), actionMessage, isDefault, isPrimary) { AbortNotificationOnCompletion = abortNotificationOnCompletion };

        public static NotificationAction ForCommand(ICommand command, string actionMessage, bool isDefault = false, bool isPrimary = false)
            => new(command, actionMessage, isDefault, isPrimary);

        public static NotificationAction NoOp(string actionMessage = "Ok", bool isDefault = false)
            => ForAction(() => { }, actionMessage, isDefault);

        /// <summary>Runs the action; an async command is awaited.</summary>
        public async Task Invoke()
        {
            if (Command is IAsyncRelayCommand asyncCommand) await asyncCommand.ExecuteAsync(null).ConfigureAwait(false);
            else if (Command.CanExecute(null)) Command.Execute(null);
        }
    }

    public static class NotificationActionExtensions
    {
        public static NotificationAction ToNotificationAction(this ICommand command, string actionMessage, bool isDefault = false)
            => NotificationAction.ForCommand(command, actionMessage, isDefault);
    }
}
