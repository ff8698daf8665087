// Stands in for DorneBex.Mvvm.ApplicationUtility of the maker's MVVM library: shared helpers of the application.
using CommunityToolkit.Mvvm.Messaging;

namespace DorneBex.Mvvm
{
    public sealed class ApplicationUtility
    {
        public ApplicationUtility(IMessenger messenger)
        {
            Messenger = messenger;
        }

        public IMessenger Messenger { get; }
    }
}
