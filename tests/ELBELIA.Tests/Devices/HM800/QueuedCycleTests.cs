using System;
using System.Collections.Concurrent;
using System.IO;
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
    /// A cycle a gauge starts from its PlotCompleted handler (as DoubleGrainGage does for a cycle
    /// queued by a countdown that expired mid-cycle), on a Twin HiCap (two observers) with the
    /// HM800 plugin's emulator and Plot script.
    /// </summary>
    public class QueuedCycleTests : IDisposable
    {
        private readonly TwinHiCap _device;

        public QueuedCycleTests()
        {
            var root = PluginRoot();
            var logger = new TraceDeviceLogger("HM800");
            var can = new CanCommunication(new NoDeviceChanges(), new CanCommunication.DefaultCanPortProvider(), logger);
            _device = new TwinHiCap(new DeviceScriptRunner("Twin HiCap"), new CanModuleBuilder(can, logger), logger)
            {
                EnableEmulator = true,
                EmulatorDirectory = Path.Combine(root, "Settings", "Emulator.xml"),
            };
            _device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Enable, Path.Combine(root, "Scripts", "Initialization.py"));
            for (var observer = 1; observer <= 2; observer++)
                _device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Plot, observer, Path.Combine(root, "Scripts", "Plot.py"));
        }

        public void Dispose() => _device.Disable(false).Wait(5000);

        private static string PluginRoot([CallerFilePath] string sourceFile = "")
        {
            var dir = new DirectoryInfo(Path.GetDirectoryName(sourceFile));
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "ELBELIA.sln")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "010_ELBELIADevicesHM800");
        }

        [Fact]
        public void CycleStartedFromPlotCompletedIsTheNextObserversFirstCycle()
        {
            Assert.True(_device.Enable().Wait(20000));
            var events = new BlockingCollection<string>();
            _device.PlotStarted += (s, e) => events.Add($"started {e.Observer}/{e.CurrentCycle}");
            var queued = false;
            _device.PlotCompleted += (s, e) =>
            {
                events.Add($"completed {e.Observer}/{e.CurrentCycle}");
                if (!queued)
                {
                    queued = true;
                    _device.Cycle();
                }
            };
            _device.StartCollection();

            _device.Cycle();

            foreach (var expected in new[] { "started 1/1", "completed 1/1", "started 2/1", "completed 2/1" })
            {
                Assert.True(events.TryTake(out var seen, 15000), $"no event where '{expected}' was expected");
                Assert.Equal(expected, seen);
            }
        }

        private sealed class NoDeviceChanges : IDeviceChangeNotifier
        {
            public event EventHandler<DeviceChangedEventArgs> DeviceChanged { add { } remove { } }
        }
    }
}
