// Stands in for the RegisterSafe messenger extension of the maker's MVVM library.
using CommunityToolkit.Mvvm.Messaging;

namespace DorneBex.Mvvm.Notification
{
    public static class WeakReferenceMessengerExtensions
    {
        /// <summary>Registers the handler unless the recipient already has one for this message type.</summary>
        public static bool RegisterSafe<TMessage>(this IMessenger messenger, object recipient, MessageHandler<object, TMessage> handler) where TMessage : class
        {
            if (messenger.IsRegistered<TMessage>(recipient)) return false;
            messenger.Register(recipient, handler);
            return true;
        }
    }
}
