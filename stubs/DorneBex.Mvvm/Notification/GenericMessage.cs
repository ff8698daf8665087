// Stands in for DorneBex.Mvvm.Notification.GenericMessage<T> of the maker's MVVM library: a messenger message carrying a value.
namespace DorneBex.Mvvm.Notification
{
    public class GenericMessage<T>
    {
        public GenericMessage(T content)
            : this(null, content)
        {
        }

        public GenericMessage(object? sender, T content)
        {
            Sender = sender;
            Content = content;
        }

        public object? Sender { get; }

        public T Content { get; }
    }
}
