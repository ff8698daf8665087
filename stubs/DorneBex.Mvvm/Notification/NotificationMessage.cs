// Stands in for DorneBex.Mvvm.Notification.NotificationMessage of the maker's MVVM library: a messenger message carrying a notification string.
namespace DorneBex.Mvvm.Notification
{
    public class NotificationMessage
    {
        public NotificationMessage(string notification)
            : this(null, notification)
        {
        }

        public NotificationMessage(object? sender, string notification)
        {
            Sender = sender;
            Notification = notification;
        }

        public object? Sender { get; }

        public string Notification { get; }
    }

    public class NotificationMessage<T> : NotificationMessage
    {
        public NotificationMessage(T content, string notification)
            : this(null, content, notification)
        {
        }

        public NotificationMessage(object? sender, T content, string notification)
            : base(sender, notification)
        {
            Content = content;
        }

        public T Content { get; }
    }

    /// <summary>A notification message whose receiver answers through the callback.</summary>
    public class NotificationMessageAction<TCallbackParameter> : NotificationMessage
    {
        private readonly System.Action<TCallbackParameter> _callback;

        public NotificationMessageAction(string notification, System.Action<TCallbackParameter> callback)
            : this(null, notification, callback)
        {
        }

        public NotificationMessageAction(object? sender, string notification, System.Action<TCallbackParameter> callback)
            : base(sender, notification)
        {
            _callback = callback ?? throw new System.ArgumentNullException(nameof(callback));
        }

        public void Execute(TCallbackParameter parameter) => _callback(parameter);
    }
}
