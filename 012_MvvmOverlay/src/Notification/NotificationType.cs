/*
 * Two notification kinds: toast notifications and user notifications.
 */
namespace Mvvm.Overlay.Notification
{
    public enum NotificationType
    {
        Toast,
        User
    }
}
