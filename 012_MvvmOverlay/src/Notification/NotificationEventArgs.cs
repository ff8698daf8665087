using System;

namespace Mvvm.Overlay.Notification
{
    /// <summary>
    /// Carries a notification from NotificationHub to its subscribers.
    /// </summary>
    public class NotificationEventArgs<T> : EventArgs where T : Notification
    {
        public NotificationEventArgs(T notification)
        {
            Notification = notification;
        }

        public T Notification { get; private set; }
    }
}
