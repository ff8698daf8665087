// Stands in for DorneBex.Mvvm.Notification.NotificationEventArgs<T> of the maker's MVVM library.
using System;

namespace DorneBex.Mvvm.Notification
{
    public class NotificationEventArgs<T> : EventArgs where T : Notification
    {
        public NotificationEventArgs(T notification)
        {
            Notification = notification;
        }

        public T Notification { get; }
    }
}
