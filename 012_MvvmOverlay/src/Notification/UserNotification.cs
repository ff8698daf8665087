using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Mvvm.Overlay.Notification
{
    /// <summary>
    /// A modal message the user answers by choosing one of its actions. While Processing is set and
    /// no action is given, it shows as busy and only the sender can dismiss it.
    /// </summary>
    public class UserNotification : Notification
    {
        private IList<UserNotificationAction> _actions = new ReadOnlyCollection<UserNotificationAction>(new List<UserNotificationAction>());
        private bool _processing;

        public UserNotification(string message, string caption, NotificationSeverity severity,
            NotificationPriority priority = NotificationPriority.Normal)
            : base(message, caption, severity, priority)
        {
        }

        public IList<UserNotificationAction> Actions
        {
            get { return _actions; }
        }

        public bool Processing
        {
            get { return _processing; }
            set
            {
                _processing = value;
                RaiseChanged();
            }
        }

        public virtual void SetUserActions(IEnumerable<UserNotificationAction> actions)
        {
            _actions = new ReadOnlyCollection<UserNotificationAction>(actions.ToList());
            RaiseChanged();
        }

        public override void Send()
        {
            NotificationHub.Send(this);
        }

        public static UserNotification SendError(string message, string caption, params UserNotificationAction[] actions)
        {
            return Send(new UserNotification(message, caption, NotificationSeverity.Error), actions);
        }

        public static UserNotification SendWarning(string message, string caption, params UserNotificationAction[] actions)
        {
            return Send(new UserNotification(message, caption, NotificationSeverity.Warning), actions);
        }

        public static UserNotification SendSuccess(string message, string caption, params UserNotificationAction[] actions)
        {
            return Send(new UserNotification(message, caption, NotificationSeverity.Success), actions);
        }

        /// <summary>
        /// A notification sent without actions gets a plain Ok, so the user can close it.
        /// </summary>
        protected static T Send<T>(T notification, UserNotificationAction[] actions) where T : UserNotification
        {
            notification.SetUserActions(actions == null || actions.Length == 0 ? new[] { UserNotificationAction.NoOp() } : actions);
            notification.Send();
            return notification;
        }
    }
}
