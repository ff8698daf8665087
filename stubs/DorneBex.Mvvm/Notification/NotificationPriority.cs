// Stands in for DorneBex.Mvvm.Notification.NotificationPriority of the maker's MVVM library.
namespace DorneBex.Mvvm.Notification
{
    public enum NotificationPriority
    {
        Default,
        Normal = Default,
        High,
    }
}
