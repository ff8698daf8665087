// Stands in for DorneBex.Mvvm.Notification.NotificationType of the maker's MVVM library: how serious a notification the program asks for is.
namespace DorneBex.Mvvm.Notification
{
    public enum NotificationType
    {
        Warning,
        Error,
    }
}
