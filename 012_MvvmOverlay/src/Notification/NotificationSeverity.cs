/*
 * Six severity categories, Success through Critical, that a notification can carry.
 */
namespace Mvvm.Overlay.Notification
{
    public enum NotificationSeverity
    {
        Success,
        Normal,
        Warning,
        Error,
        Information,
        Critical
    }
}
