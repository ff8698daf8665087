// Stands in for DorneBex.Mvvm.Notification.NotificationSeverity of the maker's MVVM library.
namespace DorneBex.Mvvm.Notification
{
    public enum NotificationSeverity
    {
        Normal,
        Info,
        Success,
        Attention,
        Warning,
        High,
        Error,
    }
}
