// Stands in for DorneBex.Mvvm.Notification.ShutdownMessage of the maker's MVVM library: sent on the messenger when the application shuts down.
namespace DorneBex.Mvvm.Notification
{
    public class ShutdownMessage
    {
    }
}
