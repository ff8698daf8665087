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

        private string _message = string.Empty;
        private string _caption = string.Empty;

        public string Message
        {
            get => _message;
            set
            {
                _message = value ?? string.Empty;
                RaiseChanged();
            }
        }

        public string Caption
        {
            get => _caption;
            set
            {
                _caption = value ?? string.Empty;
                RaiseChanged();
            }
        }

        public NotificationSeverity Severity { get; }

        public NotificationPriority Priority { get; }

        public DateTime TimeStamp { get; }

        public event EventHandler? DismissRequested;

        /// <summary>Raised when the text or state of the notification changes.</summary>
        public event EventHandler? Changed;

        public abstract void Send();

        public virtual void Dismiss() => DismissRequested?.Invoke(this, EventArgs.Empty);

        /// <summary>Replaces the text of a notification that may already be on screen.</summary>
        public void Update(string message, string caption)
        {
            _message = message ?? string.Empty;
            _caption = caption ?? string.Empty;
            RaiseChanged();
        }

        protected void RaiseChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }
}
