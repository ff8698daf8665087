/*
 * Checks that toasts and user notifications posted through the static NotificationHub reach
 * subscribed handlers with their message, severity and actions. Each handler filters on its own
 * caption, so other posts are ignored, and is removed in finally so it does not outlive its test.
 * The blocking case also shows that its returned task stays open until one of its actions runs.
 */
using Mvvm.Overlay.Notification;
using Xunit;

namespace ELBELIA.Tests.Views
{
    /// <summary>Toasts and user notifications reach the views subscribed to NotificationHub.</summary>
    [Collection("Views")]
    public sealed class NotificationTests
    {
        [Fact]
        public void ToastNotification_ReachesToastSubscribers()
        {
            ToastNotification received = null;
            EventHandler<NotificationEventArgs<ToastNotification>> handler = (s, e) =>
            {
                if (e.Notification.Caption == "Scale") received = e.Notification;
            };
            NotificationHub.ToastNotificationRequest += handler;
            try
            {
                ToastNotification.SendWarning("Weight is drifting", "Scale");
            }
            finally
            {
                NotificationHub.ToastNotificationRequest -= handler;
            }

            Assert.Equal("Weight is drifting", received.Message);
            Assert.Equal(NotificationSeverity.Warning, received.Severity);
        }

        [Fact]
        public void BlockingUserNotification_ReachesSubscribersAndIsAnsweredByTheChosenAction()
        {
            UserNotification received = null;
            EventHandler<NotificationEventArgs<UserNotification>> handler = (s, e) =>
            {
                if (e.Notification.Caption == "Node ID") received = e.Notification;
            };
            var chosen = "";
            NotificationHub.UserNotificationRequest += handler;
            Task answered;
            try
            {
                // The send returns before any answer; the task completes only when a chosen action
                // has run.
                answered = BlockingUserNotification.SendWarning("Update the node ID?", "Node ID",
                    UserNotificationAction.ForAction(() => chosen = "update", "Update"),
                    UserNotificationAction.NoOp("Cancel"));
            }
            finally
            {
                NotificationHub.UserNotificationRequest -= handler;
            }

            Assert.Equal(new[] { "Update", "Cancel" }, received.Actions.Select(a => a.ActionMessage));
            Assert.False(answered.IsCompleted);

            // Runs the Update action as if the user had pressed it, which sets chosen and
            // completes the task.
            received.Actions[0].Action.Execute(null);

            Assert.Equal("update", chosen);
            // The wait is bounded, so a task that never completes fails the test instead of
            // hanging it.
            Assert.True(answered.Wait(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void UserNotification_SentWithoutActions_GetsAnOkSoTheUserCanCloseIt()
        {
            UserNotification received = null;
            EventHandler<NotificationEventArgs<UserNotification>> handler = (s, e) =>
            {
                if (e.Notification.Caption == "Export") received = e.Notification;
            };
            NotificationHub.UserNotificationRequest += handler;
            try
            {
                UserNotification.SendError("The file is in use", "Export");
            }
            finally
            {
                NotificationHub.UserNotificationRequest -= handler;
            }

            Assert.Equal(NotificationSeverity.Error, received.Severity);
            // With no actions given, exactly one executable action is added, so the notification
            // can be closed.
            Assert.True(Assert.Single(received.Actions).Action.CanExecute(null));
        }
    }
}
