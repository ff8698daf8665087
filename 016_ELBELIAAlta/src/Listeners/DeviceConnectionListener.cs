/*
 * Collects device enable, disable, halt and resume events from the plot collector, plot collector
 * attachment and observation wedge facades, and raises them again as one set of events. It also
 * keeps one user notification for each device that dropped unexpectedly. An unexpected disable
 * posts an error notification with a disable-device action, or updates the existing one and posts
 * it again if it was dismissed. A reconnect, a resume, or a disable that is neither recoverable
 * nor recovering dismisses and removes that notification. The notification map is only touched
 * under a lock, and Dispose unhooks every attached facade.
 */
using DorneBex.Core;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Devices;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Listeners;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.Listeners;

[Injectable(InjectAs.Singleton)]
[Injectable<IDeviceConnectionListener>(InjectAs.ForwardSingleton)]
[Injectable<IDeviceConnectionListenerControl>(InjectAs.ForwardSingleton)]
public sealed partial class DeviceConnectionListener : IDisposable, IDeviceConnectionListenerControl, IDeviceConnectionListener
{
    private readonly ILogger _logger;
    /// <summary>
    /// Lock shared by all handlers that read or change _notifications.
    /// </summary>
    private readonly object _gate = new();

    /// <summary>
    /// Keyed by the device that dropped, so repeated unexpected drops of one device update a single
    /// notification instead of adding more.
    /// </summary>
    private readonly Dictionary<IEnableable, UserNotification> _notifications = [];
    /// <summary>
    /// Every facade subscribed to, kept so Dispose can remove the same handlers.
    /// </summary>
    private readonly List<IDevicePluginProviderFacade> _proxies = [];

    public DeviceConnectionListener(IPluginAccessor pluginAccessor, ILogger<DeviceConnectionListener> logger)
    {
        ArgumentNullException.ThrowIfNull(pluginAccessor);

        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        // These three are attached at construction; AttachFacade is public, so more can be
        // attached later.
        AttachFacade(pluginAccessor.Plugins.PlotCollectors);
        AttachFacade(pluginAccessor.Plugins.PlotCollectorAttachments);
        AttachFacade(pluginAccessor.Plugins.ObservationWedges);
    }

    public event EventHandler<DisabledEventArgs>? DeviceDisabled;

    public event EventHandler<EnabledEventArgs>? DeviceEnabled;

    public event EventHandler<HaltedEventArgs>? DeviceHalted;

    public event EventHandler? DeviceResumed;

    public bool IsDeviceBusy { get; private set; }

    public event EventHandler? IsDeviceBusyChanged;

    public void SetBusy(bool busy)
    {
        // There is no equality check, so setting the same value again still raises
        // IsDeviceBusyChanged.
        IsDeviceBusy = busy;
        IsDeviceBusyChanged?.Invoke(this, EventArgs.Empty);
    }

    public void Dispose()
    {
        foreach (var proxy in _proxies)
        {
            proxy.DeviceDisabled -= WhenDeviceIsDisabled;
            proxy.DeviceEnabled -= WhenDeviceIsEnabled;
            proxy.DeviceHalted -= WhenDeviceHalts;
            proxy.DeviceResumed -= WhenDeviceResumes;
        }
    }

    public void AttachFacade(IDevicePluginProviderFacade facade)
    {
        // Attaching one facade twice subscribes twice and lists it twice, so its events are
        // handled twice; Dispose then unsubscribes both.
        ArgumentNullException.ThrowIfNull(facade);

        facade.DeviceDisabled += WhenDeviceIsDisabled;
        facade.DeviceEnabled += WhenDeviceIsEnabled;
        facade.DeviceHalted += WhenDeviceHalts;
        facade.DeviceResumed += WhenDeviceResumes;

        _proxies.Add(facade);
    }

    private void RaiseConnected(EnabledEventArgs args)
    {
        // The device, not the facade, becomes the sender of the re-raised event.
        DeviceEnabled?.Invoke(args.Enableable, args);
    }

    private void RaiseDisconnected(DisabledEventArgs args)
    {
        DeviceDisabled?.Invoke(args.Enableable, args);
    }

    private void RaiseHalted(object? device, HaltedEventArgs args)
    {
        DeviceHalted?.Invoke(device, args);
    }

    private void RaiseResumed(IDevice device)
    {
        DeviceResumed?.Invoke(device, EventArgs.Empty);
    }

    private void WhenDeviceIsDisabled(object? sender, DisabledEventArgs e)
    {
        // With no device there is nothing to key a notification on, so the event is not raised
        // again either.
        if (e.Enableable is null)
        {
            return;
        }

        lock (_gate)
        {
            if (e.Unexpected)
            {
                if (!_notifications.ContainsKey(e.Enableable))
                {
                    var notification = new UserNotification(e.Reason, Resource.DeviceDisconnected, NotificationSeverity.Error);

                    // The action shows a progress message and starts Disable, waits up to 30
                    // seconds for it, and reports a timeout in the log and to the user. The
                    // progress message is disposed in every case.
                    notification.SetUserActions([NotificationAction.ForAction(async () =>
                    {
                        _logger.LogInformation("User initiated disable after unexpected disconnect");

                        var messageBox = await ProgressMessage.ShowAsync();

                        try
                        {
                            var task = e.Enableable.Disable();

                            try
                            {
                                await task.WithTimeout(TimeSpan.FromSeconds(30));
                            }
                            catch (TimeoutException)
                            {
                                _logger.LogWarning(Resource.TimeoutWaitingToDisable);

                                await UserNotification.ShowError(Resource.TimeoutWaitingToDisable, Resource.DeviceDisconnected);
                            }
                        }
                        finally
                        {
                            // The progress message is disposed only when one was returned.
                            if (messageBox is not null)
                            {
                                await messageBox.DisposeAsync();
                            }
                        }
                    }, Resource.DisableDevice, true)]);

                    // The notification shows as processing while the device reports that it is
                    // recovering.
                    notification.Processing = e.Recovering;

                    _notifications.Add(e.Enableable, notification);

                    UserNotificationPost.Post(notification);
                }
                else
                {
                    var notification = _notifications[e.Enableable];
                    // Captured before Update, so a dismissed notification is posted again, while a
                    // visible one is only updated in place.
                    var wasDismissed = notification.IsDismissed;

                    notification.Processing = e.Recovering;
                    notification.Update(e.Reason, Resource.DeviceDisconnected);

                    if (wasDismissed)
                    {
                        UserNotificationPost.Post(notification);
                    }
                }
            }
            else if (!e.Recoverable && !e.Recovering)
            {
                if (_notifications.ContainsKey(e.Enableable))
                {
                    _notifications[e.Enableable].Dismiss();
                    _notifications.Remove(e.Enableable);
                }
            }
        }

        // Raised after the lock is released, so subscribers never run while holding _gate.
        RaiseDisconnected(e);
    }

    private void WhenDeviceIsEnabled(object? sender, EnabledEventArgs e)
    {
        // Only a reconnect clears a notification; a first enable leaves the map unchanged.
        if (e.IsReconnect)
        {
            lock (_gate)
            {
                if (_notifications.ContainsKey(e.Enableable))
                {
                    _notifications[e.Enableable].Dismiss();
                    _notifications.Remove(e.Enableable);
                }
            }
        }

        RaiseConnected(e);
    }

    /// <summary>
    /// A halt is passed on with the halting device as sender.
    /// </summary>
    private void WhenDeviceHalts(object? sender, HaltedEventArgs e)
    {
        RaiseHalted(sender, e);
    }

    private void WhenDeviceResumes(object? sender, EventArgs e)
    {
        // Senders that are not IDevice still raise DeviceResumed, with a null sender.
        if (sender is IDevice device)
        {
            lock (_gate)
            {
                if (_notifications.ContainsKey(device))
                {
                    _notifications[device].Dismiss();
                    _notifications.Remove(device);
                }
            }
        }

        RaiseResumed(sender as IDevice);
    }
}
