/*
 * Turns device error events from the plugin host's device facades into blocking user
 * notifications. Off the UI thread, it also holds the raising thread until the user answers. The
 * answer comes back by setting Abort, Retry or Ignore on the event arguments, which the device
 * sees once the handler returns. Dispose unsubscribes from every attached facade and dismisses the
 * notifications still being waited on, which releases their threads.
 */
using ELBELIA.Devices;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Properties;
using Mvvm.Overlay.Notification;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace ELBELIA.Plugins.Listeners
{
    public class DeviceErrorListener : IDisposable
    {
        private readonly List<IDevicePluginProviderFacade> _proxies = new List<IDevicePluginProviderFacade>();

        /// <summary>
        /// Notifications whose handler is currently blocked in Wait; Dispose dismisses these so
        /// those threads can return.
        /// </summary>
        private readonly List<BlockingUserNotification> _awaiting = new List<BlockingUserNotification>();

        /// <summary>
        /// When set, each wait is bounded by this value, which is passed to Wait. Null means
        /// waiting until the user answers or the notification is dismissed.
        /// </summary>
        private readonly int? _timeout;

        private bool _disposed;


        public DeviceErrorListener(IPluginHost pluginHost, int? timeout = null)
        {
            this._timeout = timeout;

            if (pluginHost is null)
            {
                throw new ArgumentNullException(nameof(pluginHost));
            }

            // Subscribes to the host's four device facade collections; AttachFacade throws if any
            // of them is null.
            this.AttachFacade(pluginHost.PlotCollectorPlugins);
            this.AttachFacade(pluginHost.PlotCollectorAttachmentPlugins);
            this.AttachFacade(pluginHost.StandaloneDevicePlugins);
            this.AttachFacade(pluginHost.ObservationWedgePlugins);
        }


        /// <summary>
        /// Can also be called later for further facades, and every attached facade is unsubscribed
        /// in Dispose. Attaching the same facade twice subscribes the handler twice.
        /// </summary>
        public void AttachFacade(IDevicePluginProviderFacade facade)
        {
            if (facade is null)
            {
                throw new ArgumentNullException(nameof(facade));
            }

            facade.ErrorOccured += this.OnDeviceErrorOccurred;
            this._proxies.Add(facade);
        }


        public void Dispose()
        {
            // Set before dismissing, so that a handler which sends its notification after this
            // point returns instead of starting a wait that nothing would end.
            this._disposed = true;

            foreach (IDevicePluginProviderFacade proxy in this._proxies)
            {
                proxy.ErrorOccured -= this.OnDeviceErrorOccurred;
            }

            // Iterates over a copy, because dismissing releases waiting handlers, which then
            // remove their notification from _awaiting.
            foreach (BlockingUserNotification blockingUserNotification in this._awaiting.ToArray())
            {
                blockingUserNotification.Dismiss();
            }
        }


        private void OnDeviceErrorOccurred(object sender, ErrorEventArgs e)
        {
            if (sender is Device && (sender as Device).IsDisposed)
            {
                // Don't report an error for a device that is disposed
                return;
            }

            // Any flag already set means another subscriber has answered, so no second prompt is
            // shown.
            if (e.Ignore || e.Retry || e.Abort)
            {
                return;
            }

            BlockingUserNotification notification;
            // The buttons offered follow what the device allows: abort, retry and ignore; retry
            // and ignore; or ignore and abort. Each button only sets its flag on the event
            // arguments.
            if (e.CanRetry && e.CanAbort)
            {
                notification = new BlockingUserNotification(e.Message, e.Caption ?? Resources.DeviceErrorOccurredErrorMessage, e.IsWarning ? NotificationSeverity.Warning : NotificationSeverity.Critical);
                notification.SetUserActions(new UserNotificationAction[]
                {
                    UserNotificationAction.ForAction(() => e.Abort = true, e.AbortText ?? Resources.Abort),
                    UserNotificationAction.ForAction(() => e.Retry = true, e.RetryText ?? Resources.Retry),
                    UserNotificationAction.ForAction(() => e.Ignore = true, e.IgnoreText ?? Resources.Ignore)
                });
            }
            else if (e.CanRetry)
            {
                notification = new BlockingUserNotification(e.Message, e.Caption ?? Resources.DeviceErrorOccurredErrorMessage, e.IsWarning ? NotificationSeverity.Warning : NotificationSeverity.Critical);
                notification.SetUserActions(new UserNotificationAction[]
                {
                    UserNotificationAction.ForAction(() => e.Retry = true, e.RetryText ?? Resources.Retry),
                    UserNotificationAction.ForAction(() => e.Ignore = true, e.IgnoreText ?? Resources.Ignore)
                });
            }
            else if (e.CanAbort)
            {
                notification = new BlockingUserNotification(e.Message, e.Caption ?? Resources.DeviceErrorOccurredErrorMessage, e.IsWarning ? NotificationSeverity.Warning : NotificationSeverity.Critical);
                notification.SetUserActions(new UserNotificationAction[]
                {
                    UserNotificationAction.ForAction(() => e.Ignore = true, e.IgnoreText ?? Resources.Ignore),
                    UserNotificationAction.ForAction(() => e.Abort = true, e.AbortText ?? Resources.Abort)
                });
            }
            else
            {
                // With neither retry nor abort allowed, the notice is always critical, even for
                // warnings. It offers no buttons, and the error is ignored at once.
                notification = new BlockingUserNotification(e.Message, e.Caption ?? Resources.DeviceErrorOccurredErrorMessage, NotificationSeverity.Critical);
                e.Ignore = true;
            }

            notification.Send();

            if (this._disposed)
            {
                return;
            }

            if (Application.Current != null && Thread.CurrentThread.ManagedThreadId == Application.Current.Dispatcher.Thread.ManagedThreadId)
            {
                // Don't wait for the notification if we are running on the main thread - this will hang the app since the notification can't be handled
                return;
            }
            
            // Tracked only while waiting, so Dispose can dismiss it. It is removed again once Wait
            // returns, whether through an answer, a dismissal or the timeout.
            this._awaiting.Add(notification);
            if (this._timeout != null)
            {
                notification.Wait(_timeout.Value);
            }
            else
            {
                notification.Wait();
            }

            this._awaiting.Remove(notification);
        }
    }
}
