/*
 * Priority levels; High has the lowest value, 0, and ranks first.
 */
namespace Mvvm.Overlay.Notification
{
    public enum NotificationPriority
    {
        High,
        Normal,
        Low
    }
}
