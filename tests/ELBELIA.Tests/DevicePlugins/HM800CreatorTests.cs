using System.Collections.Concurrent;
using System.Diagnostics;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Scripting;
using ELBELIA.Plugins;
using Mvvm.Overlay.Notification;
using Xunit;
using AltaResource = ELBELIA.Alta.Properties.Resource;

namespace ELBELIA.Tests.DevicePlugins;

/// <summary>
/// Every gauge model the HM800 plugin (part 010) offers, created by its creator from an installed
/// plugin folder as the plugin host calls it, enabled on the emulator (the demo on its own
/// simulated modules) and harvesting one plot on each side.
/// </summary>
public sealed class HM800CreatorTests
{
    [Theory]
    [InlineData(typeof(ClassicDeviceCreator))]
    [InlineData(typeof(DemoCreator))]
    [InlineData(typeof(GenericDeviceCreator))]
    [InlineData(typeof(GenericSubSamplerDeviceCreator))]
    [InlineData(typeof(H2MiniDeviceCreator))]
    [InlineData(typeof(SingleBDSHCGGDeviceCreator))]
    [InlineData(typeof(SingleH2DeviceCreator))]
    [InlineData(typeof(SingleHCGGDeviceCreator))]
    [InlineData(typeof(TripleH2DeviceCreator))]
    [InlineData(typeof(TwinBDSHCGGDeviceCreator))]
    [InlineData(typeof(TwinH2DeviceCreator))]
    [InlineData(typeof(TwinHCGGDeviceCreator))]
    [InlineData(typeof(DoubleBdsCreator))]
    [InlineData(typeof(DoubleH2Creator))]
    [InlineData(typeof(DoubleHiCapCreator))]
    public void The_creator_makes_a_gauge_that_enables_and_completes_a_plot_on_each_side(Type creatorType)
    {
        using var folder = new PluginFolder(creatorType.Name,
            ("010_ELBELIADevicesHM800/Scripts", "Scripts"), ("010_ELBELIADevicesHM800/Settings", "Settings"));
        var creator = (IPluginCreator)Activator.CreateInstance(creatorType)!;
        var warnings = new List<string>();
        EventHandler<NotificationEventArgs<UserNotification>> dismiss = (s, e) =>
        {
            if (e.Notification.Message?.Contains(folder.Root) == true)
                lock (warnings) warnings.Add(e.Notification.Message);
            e.Notification.Dismiss();
        };
        // An H2 whose DSP reads as not aligned toasts.
        EventHandler<NotificationEventArgs<ToastNotification>> toast = (s, e) =>
        {
            if (e.Notification.Message == AltaResource.HM800SettingsManager_ValidateTiltCalibrations_Connected_DSP_Module_contains_default_alignment_coefficients_)
                lock (warnings) warnings.Add(e.Notification.Message);
        };
        NotificationHub.UserNotificationRequest += dismiss;
        NotificationHub.ToastNotificationRequest += toast;
        PlotCollector device = null;
        try
        {
            device = (PlotCollector)creator.CreatePlugin(folder.Configuration);
            Assert.Empty(warnings);

            if (device is DoubleGrainGage twoGauges)
            {
                // A Double reaches the emulator through its port name.
                EmulatedCanPort.EmulatorFilePath = Path.Combine(PluginFolder.RepoRoot, "010_ELBELIADevicesHM800", "Settings", "Emulator.xml");
                twoGauges.LeftGrainGage.MessageProvider.PortName = "EMU";
            }
            else if (creatorType != typeof(DemoCreator))
                device.EnableEmulator = true;
            var enabledEvents = 0;
            device.Enabled += (s, e) => Interlocked.Increment(ref enabledEvents);
            Assert.True(device.Enable().Wait(30000), "not enabled");
            Assert.True(device.IsEnabled);
            Assert.Equal(1, enabledEvents);

            var completed = new BlockingCollection<int>();
            device.PlotCompleted += (s, e) => completed.Add(e.Observer);
            device.CollectionMode = Enum.GetValues<CollectionMode>()
                .First(mode => mode != CollectionMode.None && mode != CollectionMode.Diagnostic && device.CanCollectInMode(mode));
            device.StartCollection();
            if (device is Classic classic)
            {
                // The Classic's start reply arrives on the CAN thread; a cycle asked before it is refused.
                Assert.True(SpinWait.SpinUntil(() => !classic.ConsoleModule.CommandExecutor.HasCommand(ConsoleModule.Command.ClassicFlushStop), 5000));
            }
            // A Double cycles both of its gauges at once; the other models one side a cycle.
            var sidesACycle = device is DoubleGrainGage ? device.TotalObservers : 1;
            var sides = new List<int>();
            while (sides.Count < device.TotalObservers)
            {
                device.Cycle();
                for (var i = 0; i < sidesACycle; i++)
                {
                    Assert.True(completed.TryTake(out var side, 20000), $"no plot completed after sides {string.Join(",", sides)}");
                    sides.Add(side);
                }
            }

            Assert.Equal(Enumerable.Range(1, device.TotalObservers), sides.Order());
            // The plot's weight, as the program's plot data manager reads it.
            var weights = ((IGrainMeasurer)device).GrainMeasurementAggregator;
            Assert.All(sides, side => Assert.True(weights.GetTotalWeight(side)?.Data > 0, $"no weight on side {side}"));

            // An H2's first enable on its aligned DSP backs the alignment up under its analog module's serial.
            Assert.Empty(warnings);
            var gauges = device is DoubleGrainGage both ? new object[] { both.LeftGrainGage, both.RightGrainGage } : new object[] { device };
            Assert.Equal(
                gauges.OfType<H2LegacyDevice>().Select(h2 => $"dspAlignmentSetting_{h2.AnalogModule.SerialNumber.Trim()}.xml"),
                Directory.GetFiles(folder.Root, "dspAlignmentSetting_*", SearchOption.AllDirectories).Select(Path.GetFileName));
        }
        finally
        {
            NotificationHub.UserNotificationRequest -= dismiss;
            NotificationHub.ToastNotificationRequest -= toast;
            device?.Disable(false).Wait(5000);
            creator.DestroyPlugin();
        }
    }

    [Fact]
    public void The_Triple_H2_has_the_strip_script_its_level_trip_queues_on_both_observers()
    {
        using var folder = new PluginFolder(nameof(TripleH2DeviceCreator),
            ("010_ELBELIADevicesHM800/Scripts", "Scripts"), ("010_ELBELIADevicesHM800/Settings", "Settings"));
        var creator = new TripleH2DeviceCreator();
        try
        {
            var triple = (TripleH2)creator.CreatePlugin(folder.Configuration);

            Assert.True(triple.ScriptRunner.HasCycleScript(CycleScriptType.StripVerification, 1));
            Assert.True(triple.ScriptRunner.HasCycleScript(CycleScriptType.StripVerification, 2));
        }
        finally
        {
            creator.DestroyPlugin();
        }
    }

    [Fact]
    public void The_H2_Mini_runs_a_script_for_each_script_type_it_waits_on_on_its_DSP_gates()
    {
        using var folder = new PluginFolder(nameof(H2MiniDeviceCreator),
            ("010_ELBELIADevicesHM800/Scripts", "Scripts"), ("010_ELBELIADevicesHM800/Settings", "Settings"));
        var creator = new H2MiniDeviceCreator();
        // Other tests trace on other threads at the same time: the log is written and read under its lock.
        var log = new StringWriter();
        var synchronizedLog = TextWriter.Synchronized(log);
        var listener = new TextWriterTraceListener(synchronizedLog);
        Trace.Listeners.Add(listener);
        MiniH2 mini = null;
        try
        {
            // MiniH2 waits on its action and weight-stabilizing (flush) scripts; its loader loads Strip and Flush.
            mini = (MiniH2)creator.CreatePlugin(folder.Configuration);
            Assert.True(mini.ScriptRunner.HasCycleScript(CycleScriptType.Action, 1));
            Assert.True(mini.ScriptRunner.HasCycleScript(CycleScriptType.WeightStabilizing, 1));

            // Its top and bottom gates are the DSP module's; actuator module 1 holds auxiliary outputs.
            mini.EnableEmulator = true;
            Assert.True(mini.Enable().Wait(30000), "not enabled");
            var completed = new ManualResetEventSlim();
            mini.PlotCompleted += (s, e) => completed.Set();
            mini.CollectionMode = CollectionMode.Shake;
            mini.StartCollection();
            mini.Cycle();
            Assert.True(completed.Wait(20000), "no plot completed");
            Trace.Flush();
            string cycled;
            lock (synchronizedLog) cycled = log.ToString();
            Assert.Contains($"Cycling {mini.DspModule.DspActuator1.Name}.", cycled);
            Assert.DoesNotContain($"Cycling {mini.ActuatorModule1.Actuator1.Name}.", cycled);
        }
        finally
        {
            Trace.Listeners.Remove(listener);
            mini?.Disable(false).Wait(5000);
            creator.DestroyPlugin();
        }
    }

    [Theory]
    [InlineData(ModuleConfigurationType.H2)]
    [InlineData(ModuleConfigurationType.HighCapBds)]
    public void A_node_id_scan_given_no_gauge_builds_one_of_its_type_and_finds_none_on_an_empty_bus(ModuleConfigurationType type)
    {
        var changer = new Hm800ModuleNodeIdChanger(type, new TraceDeviceLogger("HM800"));

        changer.ScanForModules();

        Assert.Equal(AltaResource.NoGrainGageFound, changer.ErrorStatusMessage);
        // A new type releases the gauge the scan built.
        changer.CurrentGraingageModuleConfigurationType = ModuleConfigurationType.HighCap;
    }
}
