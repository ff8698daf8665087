// Stands in for DorneBex.Mvvm.Notification.ShutdownMessage of the maker's MVVM library: sent on the messenger when the application shuts down; the sender awaits its recipients.
namespace DorneBex.Mvvm.Notification
{
    public class ShutdownMessage : AsyncMessage
    {
    }
}
