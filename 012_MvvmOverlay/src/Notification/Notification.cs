using System;

namespace Mvvm.Overlay.Notification
{
    /// <summary>
    /// A message for the user. Views listen to Changed to redraw it and to DismissRequested to take
    /// it away.
    /// </summary>
    public abstract class Notification
    {
        private string _caption;
        private string _message;

        protected Notification(string message, string caption, NotificationSeverity severity,
            NotificationPriority priority = NotificationPriority.Normal)
        {
            _message = message;
            _caption = caption;
            Severity = severity;
            Priority = priority;
            TimeStamp = DateTime.Now;
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                RaiseChanged();
            }
        }

        public string Caption
        {
            get { return _caption; }
            set
            {
                _caption = value;
                RaiseChanged();
            }
        }

        public NotificationSeverity Severity { get; private set; }

        public NotificationPriority Priority { get; private set; }

        public DateTime TimeStamp { get; private set; }

        public event EventHandler Changed;

        public event EventHandler DismissRequested;

        /// <summary>
        /// Hands the notification to NotificationHub, which passes it to the views subscribed.
        /// </summary>
        public abstract void Send();

        /// <summary>
        /// Asks the view showing the notification to take it away.
        /// </summary>
        public virtual void Dismiss()
        {
            DismissRequested?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
