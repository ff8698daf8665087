// Stands in for DorneBex.Mvvm.Notification.UserNotification of the maker's MVVM library: a notification the user answers with one of its actions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace DorneBex.Mvvm.Notification
{
    public class UserNotification : Notification
    {
        private TaskCompletionSource<NotificationAction?> _answer = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private int _completed;
        private bool _processing;

        public UserNotification(string message, string caption, NotificationSeverity severity = NotificationSeverity.Normal, NotificationPriority priority = NotificationPriority.Default)
            : base(message, caption, severity, priority)
        {
        }

        public IReadOnlyList<NotificationAction> Actions { get; private set; } = Array.Empty<NotificationAction>();

        /// <summary>The action the user chose, once answered.</summary>
        public NotificationAction? SelectedAction { get; private set; }

        /// <summary>The answer a caller awaits: true once the user chose one of the notification's actions.</summary>
        public static implicit operator bool(UserNotification notification) => notification?.SelectedAction != null;

        public bool IsCompleted => Volatile.Read(ref _completed) == 1;

        /// <summary>True once the notification left the screen, answered or dismissed, until it is sent again.</summary>
        public bool IsDismissed => IsCompleted;

        /// <summary>Shows the notification as busy (e.g. while a device recovers).</summary>
        public bool Processing
        {
            get => _processing;
            set
            {
                _processing = value;
                RaiseChanged();
            }
        }

        public event EventHandler? Completed;

        public virtual void SetUserActions(IEnumerable<NotificationAction> actions) => Actions = actions.ToList();

        /// <summary>Sending an answered or dismissed notification again puts it back on screen for a new answer.</summary>
        public override void Send()
        {
            if (Interlocked.Exchange(ref _completed, 0) == 1) _answer = new(TaskCreationOptions.RunContinuationsAsynchronously);
            SelectedAction = null;
            NotificationHub.Send(this);
        }

        /// <summary>Runs the chosen action and completes the notification.</summary>
        public async Task Select(NotificationAction action)
        {
            if (Interlocked.Exchange(ref _completed, 1) == 1) return;
            SelectedAction = action;
            try
            {
                await action.Invoke().ConfigureAwait(false);
            }
            finally
            {
                Completed?.Invoke(this, EventArgs.Empty);
                _answer.TrySetResult(action);
            }
        }

        public override void Dismiss()
        {
            if (Interlocked.Exchange(ref _completed, 1) == 0)
            {
                Completed?.Invoke(this, EventArgs.Empty);
                _answer.TrySetResult(null);
            }
            base.Dismiss();
        }

        /// <summary>Completes with the chosen action (null when dismissed).</summary>
        public Task<NotificationAction?> WaitForAnswer() => _answer.Task;

        public TaskAwaiter<NotificationAction?> GetAwaiter() => _answer.Task.GetAwaiter();

        public static UserNotification SendError(string message, string caption = "", params NotificationAction[] actions) => Post(new UserNotification(message, caption, NotificationSeverity.Error), actions);

        public static UserNotification SendWarning(string message, string caption = "", params NotificationAction[] actions) => Post(new UserNotification(message, caption, NotificationSeverity.Warning), actions);

        public static UserNotification SendSuccess(string message, string caption = "", params NotificationAction[] actions) => Post(new UserNotification(message, caption, NotificationSeverity.Success), actions);

        public static UserNotification SendNormal(string message, string caption = "", params NotificationAction[] actions) => Post(new UserNotification(message, caption, NotificationSeverity.Normal), actions);

        public static Task<UserNotification> ShowError(string message, string caption = "", params NotificationAction[] actions) => Task.FromResult(SendError(message, caption, actions));

        public static Task<UserNotification> ShowWarning(string message, string caption = "", params NotificationAction[] actions) => Task.FromResult(SendWarning(message, caption, actions));

        public static Task<UserNotification> ShowSuccess(string message, string caption = "", params NotificationAction[] actions) => Task.FromResult(SendSuccess(message, caption, actions));

        public static Task<UserNotification> ShowNormal(string message, string caption = "", params NotificationAction[] actions) => Task.FromResult(SendNormal(message, caption, actions));

        /// <summary>Sends with the given actions, or a single "Ok" when there are none.</summary>
        protected internal static T Post<T>(T notification, NotificationAction[]? actions) where T : UserNotification
        {
            notification.SetUserActions(actions == null || actions.Length == 0 ? new[] { NotificationAction.NoOp() } : actions);
            notification.Send();
            return notification;
        }
    }
}
