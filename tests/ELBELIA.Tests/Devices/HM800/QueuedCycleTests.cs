/*
 * Runs HM800 device classes on the plugin's emulator and Plot script, found by walking up from
 * this source file to the solution folder. PlotStarted and PlotCompleted events are recorded as
 * strings in a blocking collection. Each test takes a fixed number of events in arrival order to
 * see where a cycle queued during another cycle runs. The device under test is kept in a field so
 * Dispose can disable it even when an assertion fails.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.Scripting;
using Xunit;

namespace ELBELIA.Tests.Devices.HM800
{
    /// <summary>
    /// A cycle started from a PlotCompleted handler, on the HM800 plugin's emulator and Plot
    /// script: on a Twin HiCap (two observers) from a handler of the test, and on a Double HiCap
    /// (DoubleGrainGage with the left and right Single HiCap builders, as DoubleHiCapCreator builds
    /// it) as the cycle it queues when its countdown expires mid-cycle.
    /// </summary>
    public class QueuedCycleTests : IDisposable
    {
        private readonly string _root = PluginRoot();
        private readonly TraceDeviceLogger _logger = new TraceDeviceLogger("HM800");
        /// <summary>
        /// Set by each test once its device exists. Dispose disables it and waits up to 5 seconds,
        /// and skips that when no device was created.
        /// </summary>
        private Device _device;

        public void Dispose() => _device?.Disable(false).Wait(5000);

        /// <summary>
        /// CallerFilePath fills in this source file's path at compile time, so the plugin folder is
        /// found from the source tree rather than from the build output.
        /// </summary>
        private static string PluginRoot([CallerFilePath] string sourceFile = "")
        {
            var dir = new DirectoryInfo(Path.GetDirectoryName(sourceFile));
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "ELBELIA.sln")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "010_ELBELIADevicesHM800");
        }

        private string PlotScript => Path.Combine(_root, "Scripts", "Plot.py");

        /// <summary>
        /// NoDeviceChanges never raises DeviceChanged, so the CAN layer gets no plug or unplug
        /// notices during the test.
        /// </summary>
        private CanCommunication NewCan() =>
            new CanCommunication(new NoDeviceChanges(), new CanCommunication.DefaultCanPortProvider(), _logger);

        /// <summary>
        /// Takes exactly count events, waiting up to 15 seconds for each. A missing event fails the
        /// test and lists the events seen so far.
        /// </summary>
        private static string[] Take(BlockingCollection<string> events, int count)
        {
            var seen = new string[count];
            for (var i = 0; i < count; i++)
                Assert.True(events.TryTake(out seen[i], 15000), $"event {i + 1} missing; seen: {string.Join(", ", seen.Take(i))}");
            return seen;
        }

        [Fact]
        public void CycleStartedFromPlotCompletedIsTheNextObserversFirstCycle()
        {
            // Two observers, each loaded with the same Plot script. The Enable script runs while
            // the device enables.
            var device = new TwinHiCap(new DeviceScriptRunner("Twin HiCap"), new CanModuleBuilder(NewCan(), _logger), _logger)
            {
                EnableEmulator = true,
                EmulatorDirectory = Path.Combine(_root, "Settings", "Emulator.xml"),
            };
            _device = device;
            device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Enable, Path.Combine(_root, "Scripts", "Initialization.py"));
            for (var observer = 1; observer <= 2; observer++)
                device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Plot, observer, PlotScript);
            Assert.True(device.Enable().Wait(20000));
            var events = new BlockingCollection<string>();
            device.PlotStarted += (s, e) => events.Add($"started {e.Observer}/{e.CurrentCycle}");
            var queued = false;
            // The first completion queues one extra cycle from inside the handler, and the flag
            // stops later completions from queuing more.
            device.PlotCompleted += (s, e) =>
            {
                events.Add($"completed {e.Observer}/{e.CurrentCycle}");
                if (!queued)
                {
                    queued = true;
                    device.Cycle();
                }
            };
            device.StartCollection();

            device.Cycle();

            // The cycle queued during observer 1's completion runs as observer 2's first cycle,
            // not as a second cycle of observer 1.
            Assert.Equal(new[] { "started 1/1", "completed 1/1", "started 2/1", "completed 2/1" }, Take(events, 4));
        }

        [Fact]
        public void DoubleHiCapCountdownExpiredMidCycleStartsTheQueuedCycleAsTheNextPlot()
        {
            var can = NewCan();
            can.EnableEmulator = true;
            can.EmulatorDirectory = Path.Combine(_root, "Settings", "Emulator.xml");
            // Validation and initialization are skipped, so no Enable script is loaded. Each side
            // gets its own Plot script for observer 1 on its own script runner.
            var device = new DoubleGrainGage(can, new SingleHiCapLeftBuilder(), new SingleHiCapRightBuilder(), _logger)
            {
                SkipModuleValidation = true,
                SkipInitialization = true,
            };
            _device = device;
            foreach (var side in new[] { device.LeftGrainGage, device.RightGrainGage })
                side.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Plot, 1, PlotScript);
            Assert.True(device.Enable().Wait(20000));
            var events = new BlockingCollection<string>();
            device.PlotStarted += (s, e) => events.Add($"started {e.Observer}");
            device.PlotCompleted += (s, e) => events.Add($"completed {e.Observer}");
            // The countdown expires while the left gauge's first Plot script runs.
            var expired = false;
            // The handler waits synchronously on NotifyCountdownTimerExpired, so the expiry is
            // fully handled before the starting script goes on. The flag limits this to the first
            // script.
            device.LeftGrainGage.ScriptRunner.CycleScriptStarting += (s, e) =>
            {
                if (!expired)
                {
                    expired = true;
                    device.NotifyCountdownTimerExpired().Wait();
                }
            };
            device.StartCollection();

            device.Cycle();

            // Expects eight events and no ninth within a second. The events are then grouped by
            // the observer number that ends each string.
            var seen = Take(events, 8);
            Assert.False(events.TryTake(out var extra, 1000), $"unexpected {extra}");
            // Each side's plot completes, then the queued cycle starts and completes as its next plot.
            foreach (var side in new[] { "1", "2" })
                Assert.Equal(new[] { "started", "completed", "started", "completed" }, seen.Where(x => x.EndsWith(side)).Select(x => x.Split(' ')[0]));
        }

        private sealed class NoDeviceChanges : IDeviceChangeNotifier
        {
            public event EventHandler<DeviceChangedEventArgs> DeviceChanged { add { } remove { } }
        }
    }
}
