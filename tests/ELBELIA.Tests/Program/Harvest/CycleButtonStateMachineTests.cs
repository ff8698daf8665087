/*
 * Tests CycleButtonStateMachine with FakeItEasy. A fake plot collector is exposed as the active
 * collector through a fake facade, a fake plugin host and a PluginFacades built on that host, and
 * the settings return fixed countdown data. EnableCollection stubs collection as enabled with
 * manual cycles allowed, then raises CollectionEnabledChanged; this event is what moves the
 * machine from Start to Ready. The tests drive the state by raising collector and facade events
 * and then check ButtonState, visibility and the click command.
 */
using ELBELIA.Alta;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Devices;
using ELBELIA.Plugins.Hosting;
using FakeItEasy;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ELBELIA.Tests.Program.Harvest;

/// <summary>The harvest screen's cycle button: Start, cycles and cycle locks.</summary>
public class CycleButtonStateMachineTests
{
    /// <summary>
    /// The collector and facade are instance fields, so a test can restub them after the machine
    /// exists, as the last test does with ActivePlotCollectorInterface.
    /// </summary>
    private readonly IPlotCollector _collector = A.Fake<IPlotCollector>();
    private readonly IPlotCollectorPluginFacade _facade = A.Fake<IPlotCollectorPluginFacade>();

    private CycleButtonStateMachine CreateMachine()
    {
        A.CallTo(() => _facade.ActivePlotCollectorInterface).Returns(_collector);
        var host = A.Fake<IPluginHost>();
        A.CallTo(() => host.PlotCollectorPlugins).Returns(_facade);
        var accessor = A.Fake<IPluginAccessor>();
        A.CallTo(() => accessor.Plugins).Returns(new PluginFacades(host));
        var settings = A.Fake<ISettings>();
        A.CallTo(() => settings.CountdownCycleData).Returns(new CountdownCycleData(false, true, ButtonSize.Medium, true, 5));
        return new CycleButtonStateMachine(accessor, A.Fake<INavigator>(), settings, NullLogger<CycleButtonStateMachine>.Instance);
    }

    private void EnableCollection()
    {
        A.CallTo(() => _collector.CollectionEnabled).Returns(true);
        A.CallTo(() => _collector.IsManualCycleAllowed).Returns(true);
        // Stubbing the properties alone does not notify the machine. Raising the event is what
        // makes it read them and leave the Start state.
        _collector.CollectionEnabledChanged += Raise.With(new CollectionEnabledChangedArgs(true, CollectionMode.Manual));
    }

    [Fact]
    public async Task Start_enables_collection_and_then_a_click_cycles_the_collector()
    {
        using var machine = CreateMachine();
        var started = false;
        machine.StartButtonClicked += (_, _) => started = true;
        Assert.Equal(CycleButtonState.Start, machine.ButtonState);

        // In the Start state a click calls StartCollection and raises StartButtonClicked, but the
        // state stays Start until EnableCollection raises the enabled event.
        await machine.ClickButtonCommand.ExecuteAsync(null);
        A.CallTo(() => _collector.StartCollection()).MustHaveHappenedOnceExactly();
        Assert.True(started);

        EnableCollection();
        Assert.False(machine.IsStartVisible);
        Assert.Equal(CycleButtonState.Ready, machine.ButtonState);

        await machine.ClickButtonCommand.ExecuteAsync(null);
        A.CallTo(() => _collector.Cycle()).MustHaveHappenedOnceExactly();

        // A cycle that has started with CanProceed false keeps the machine cycling and off Ready.
        // CycleCompleted then returns it to Ready.
        _collector.CycleStarted += Raise.With(new CollectionEventArgs(1, 1, 0) { CanProceed = false });
        Assert.True(machine.IsCycling);
        Assert.NotEqual(CycleButtonState.Ready, machine.ButtonState);
        _collector.CycleCompleted += Raise.With(new CollectionEventArgs(1, 1, 1));
        Assert.Equal(CycleButtonState.Ready, machine.ButtonState);
    }

    [Fact]
    public void The_button_stays_locked_until_every_locker_releases_it()
    {
        using var machine = CreateMachine();
        EnableCollection();

        // Locks are named, and the button stays Locked while any named lock remains. Releasing
        // "halted" leaves "diagnostics", so the state only returns to Ready after the second
        // release.
        machine.PlaceCycleLock("halted");
        machine.PlaceCycleLock("diagnostics");
        Assert.Equal(CycleButtonState.Locked, machine.ButtonState);
        Assert.False(machine.ClickButtonCommand.CanExecute(null));

        machine.ReleaseCycleLock("halted");
        Assert.Equal(CycleButtonState.Locked, machine.ButtonState);

        machine.ReleaseCycleLock("diagnostics");
        Assert.Equal(CycleButtonState.Ready, machine.ButtonState);
        Assert.True(machine.ClickButtonCommand.CanExecute(null));
    }

    [Fact]
    public async Task When_no_collector_is_active_any_more_the_button_hides_and_a_click_reaches_no_collector()
    {
        using var machine = CreateMachine();
        EnableCollection();

        // With the facade now returning no collector, raising ActiveCollectorChanged makes the
        // machine hide the button. A later click reaches neither StartCollection nor Cycle on the
        // old collector.
        A.CallTo(() => _facade.ActivePlotCollectorInterface).Returns((IPlotCollector)null);
        _facade.ActiveCollectorChanged += Raise.With(new AsyncEventArgs());

        Assert.False(machine.IsVisible);
        await machine.ClickButtonCommand.ExecuteAsync(null);
        A.CallTo(() => _collector.StartCollection()).MustNotHaveHappened();
        A.CallTo(() => _collector.Cycle()).MustNotHaveHappened();
    }
}
