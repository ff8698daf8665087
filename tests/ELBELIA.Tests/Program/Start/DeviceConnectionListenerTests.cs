/*
 * Drives the listener through the plugin host's facades. Events raised on a faked host's plot
 * collector and observation wedge facades must reach the listener's own DeviceHalted event and the
 * static NotificationHub. The constructor wraps the fake host in real PluginFacades and hands them
 * to the listener, so each test only raises host events and watches what comes out.
 */
using DorneBex.Mvvm.Notification;
using ELBELIA.Alta.Listeners;
using ELBELIA.Alta.Plugins;
using ELBELIA.Devices;
using ELBELIA.Plugins.Hosting;
using FakeItEasy;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ELBELIA.Tests.Program.Start;

/// <summary>The listener the program's start creates to pass device connection changes of every plugin facade on.</summary>
public class DeviceConnectionListenerTests
{
    private readonly IPluginHost _host = A.Fake<IPluginHost>();
    private readonly DeviceConnectionListener _listener;

    public DeviceConnectionListenerTests()
    {
        var accessor = A.Fake<IPluginAccessor>();
        // The same PluginFacades instance is returned on every read, and the tests raise events on
        // the fake host's facades behind it.
        A.CallTo(() => accessor.Plugins).Returns(new PluginFacades(_host));
        _listener = new DeviceConnectionListener(accessor, NullLogger<DeviceConnectionListener>.Instance);
    }

    [Fact]
    public void A_halting_device_is_passed_on_as_the_sender()
    {
        var device = A.Fake<IDevice>();
        object? sender = null;
        _listener.DeviceHalted += (s, _) => sender = s;

        // Passing the device to Raise.With makes the device the event's sender, so the listener
        // must keep that sender rather than replace it with itself.
        _host.PlotCollectorPlugins.DeviceHalted += Raise.With<HaltedEventArgs>(device, new HaltedEventArgs(true, "jammed"));

        Assert.Same(device, sender);
    }

    [Fact]
    public void Repeated_unexpected_drops_of_one_device_post_one_warning_until_it_reconnects()
    {
        var device = A.Fake<IDevice>();
        var posted = new List<UserNotification>();
        EventHandler<NotificationEventArgs<UserNotification>> onPost = (_, e) => posted.Add(e.Notification);
        // NotificationHub is static, so the handler is removed in finally and never sees posts
        // from later tests.
        NotificationHub.UserNotificationRequest += onPost;
        try
        {
            _host.PlotCollectorPlugins.DeviceDisabled += Raise.With(new DisabledEventArgs(device, "cable", true, true));
            _host.PlotCollectorPlugins.DeviceDisabled += Raise.With(new DisabledEventArgs(device, "cable again", true, true));
            Assert.Single(posted);

            _host.PlotCollectorPlugins.DeviceEnabled += Raise.With(new EnabledEventArgs(device, true));
            Assert.True(posted[0].IsDismissed);
        }
        finally
        {
            NotificationHub.UserNotificationRequest -= onPost;
        }
    }

    [Fact]
    public void An_observation_wedge_halting_is_passed_on_once()
    {
        var device = A.Fake<IDevice>();
        var halts = 0;
        _listener.DeviceHalted += (_, _) => halts++;

        _host.ObservationWedgePlugins.DeviceHalted += Raise.With<HaltedEventArgs>(device, new HaltedEventArgs(true, "jammed"));

        Assert.Equal(1, halts);
    }
}
