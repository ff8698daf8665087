/*
 * Reacts to an expected disconnect while the Setup or Harvest view context is current by showing a
 * notification whose OK action navigates home. This applies to the active plot collector, or to
 * any device when no plot collector is active. It subscribes to the connection listener's
 * DeviceDisabled event at construction and unsubscribes once on Dispose.
 */
using DorneBex.Mvvm.Notification;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.ViewModels;
using DorneBex.Core;
using DorneBex.Mvvm;
using ELBELIA.Alta.Plugins;
using ELBELIA.Devices;
using ELBELIA.Plugins.Listeners;

namespace ELBELIA.Alta.Listeners;

[Injectable(InjectAs.Singleton)]
public sealed class DeviceDisconnectListener : IDisposable
{
    private readonly IPluginAccessor _pluginAccessor;
    private readonly IViewNavigation _viewNavigation;

    private IDeviceConnectionListener? _listener;

    public DeviceDisconnectListener(IPluginAccessor pluginAccessor, IViewNavigation viewNavigation, IDeviceConnectionListener listener)
    {
        _pluginAccessor = pluginAccessor;
        _viewNavigation = viewNavigation ?? throw new ArgumentNullException(nameof(viewNavigation));
        _listener = listener;

        listener.DeviceDisabled += WhenDeviceIsDisabled;
    }

    public void Dispose()
    {
        if (_listener is not null)
        {
            _listener.DeviceDisabled -= WhenDeviceIsDisabled;
            // Cleared so a second Dispose does nothing.
            _listener = null;
        }
    }

    private async void WhenDeviceIsDisabled(object? sender, DisabledEventArgs e)
    {
        // Unexpected drops are ignored here; only expected disables can send the user home.
        if (e.Unexpected)
        {
            return;
        }

        // Devices other than the active plot collector are ignored, unless no plot collector is
        // active.
        if (e.Enableable != _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface
            && _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is not null)
        {
            return;
        }

        if (MelbevoViewContext.Setup != ViewContextHub.CurrentContext &&
            MelbevoViewContext.Harvest != ViewContextHub.CurrentContext)
        {
            return;
        }

        // The message is shown through the event's HandleAsync, and navigation is bound to the
        // notification's OK action instead of running at once.
        await e.HandleAsync(async () =>
        {
            await UserNotification.ShowNormal(Resource.BailToMainMenuMessage, Resource.DeviceDisconnectedCaption, actions: [NotificationAction.ForAction(Return, Resource.Ok, true)]);
            return;

            Task Return()
            {
                return _viewNavigation.NavigateHome();
            }
        });
    }
}
