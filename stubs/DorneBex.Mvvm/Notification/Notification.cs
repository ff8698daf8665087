// Stands in for DorneBex.Mvvm.Notification.Notification of the maker's MVVM library: a message shown to the user.
using System;

namespace DorneBex.Mvvm.Notification
{
    public abstract class Notification
    {
        protected Notification(string message, string caption, NotificationSeverity severity, NotificationPriority priority = NotificationPriority.Default)
        {
            Message = message ?? string.Empty;
            Caption = caption ?? string.Empty;
            Severity = severity;
            Priority = priority;
            TimeStamp = DateTime.Now;
        }

        public string Message { get; set; }

        public string Caption { get; set; }

        public NotificationSeverity Severity { get; }

        public NotificationPriority Priority { get; }

        public DateTime TimeStamp { get; }

        public event EventHandler? DismissRequested;

        public abstract void Send();

        public virtual void Dismiss() => DismissRequested?.Invoke(this, EventArgs.Empty);
    }
}
