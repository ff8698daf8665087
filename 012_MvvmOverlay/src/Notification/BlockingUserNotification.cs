using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;

namespace Mvvm.Overlay.Notification
{
    /// <summary>
    /// A user notification the sender can wait on: Wait returns once the user chose an action or
    /// the notification was dismissed.
    /// </summary>
    public class BlockingUserNotification : UserNotification
    {
        private readonly TaskCompletionSource<bool> _answered = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        public BlockingUserNotification(string message, string caption, NotificationSeverity severity,
            NotificationPriority priority = NotificationPriority.Normal)
            : base(message, caption, severity, priority)
        {
        }

        /// <summary>
        /// Each action is wrapped so that choosing it, after running it, releases the waiters.
        /// </summary>
        public override void SetUserActions(IEnumerable<UserNotificationAction> actions)
        {
            base.SetUserActions(actions.Select(action => new UserNotificationAction(
                new RelayCommand(() =>
                {
                    action.Action.Execute(null);
                    _answered.TrySetResult(true);
                }, () => action.Action.CanExecute(null), true),
                action.ActionMessage)));
        }

        public override void Dismiss()
        {
            base.Dismiss();
            _answered.TrySetResult(false);
        }

        public void Wait()
        {
            _answered.Task.Wait();
        }

        public bool Wait(int millisecondsTimeout)
        {
            return _answered.Task.Wait(millisecondsTimeout);
        }

        /// <summary>
        /// Sends a warning and returns a task that completes once the user answered it.
        /// </summary>
        public static new Task SendWarning(string message, string caption, params UserNotificationAction[] actions)
        {
            return Send(new BlockingUserNotification(message, caption, NotificationSeverity.Warning), actions)._answered.Task;
        }
    }
}
