/*
 * Static shortcuts over UserNotification: Post sends a notification that is already built, and the
 * three Send methods pass the message, caption and actions on to the matching UserNotification
 * factory and return what it gives back.
 */
using DorneBex.Mvvm.Notification;

namespace ELBELIA.Alta
{
    /// <summary>
    /// Posts user notifications to the app's notification host.
    /// </summary>
    public static class UserNotificationPost
    {
        public static void Post(UserNotification notification) => notification.Send();

        /// <summary>
        /// With no actions given, an empty array is passed on.
        /// </summary>
        public static UserNotification SendError(string message, string caption = "", params NotificationAction[] actions) => UserNotification.SendError(message, caption, actions);

        public static UserNotification SendWarning(string message, string caption = "", params NotificationAction[] actions) => UserNotification.SendWarning(message, caption, actions);

        public static UserNotification SendSuccess(string message, string caption = "", params NotificationAction[] actions) => UserNotification.SendSuccess(message, caption, actions);
    }
}
