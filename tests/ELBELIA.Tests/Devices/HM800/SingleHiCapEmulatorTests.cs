/*
 * Drives a Single HiCap device on the plugin's emulator. The constructor loads the Initialization
 * and Tare scripts, so every test starts from a new device that it enables itself. Tests cover
 * enabling with module validation, three plots in a row, a failing tare option, the moisture curve
 * read, and a setting carried through an HM800Settings file. Dispose disables the device and waits
 * up to five seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.Scripting;
using Xunit;

namespace ELBELIA.Tests.Devices.HM800
{
    /// <summary>
    /// A Single HiCap (part 020) on the emulator and default scripts of the HM800 plugin
    /// (010_ELBELIADevicesHM800/Settings/Emulator.xml and Scripts/).
    /// </summary>
    public class SingleHiCapEmulatorTests : IDisposable
    {
        private readonly string _pluginRoot = PluginRoot();
        private readonly SingleHiCap _device;

        public SingleHiCapEmulatorTests()
        {
            _device = NewDevice();
            _device.EnableEmulator = true;
            _device.EmulatorDirectory = Path.Combine(_pluginRoot, "Settings", "Emulator.xml");
            _device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Enable, Script("Initialization.py"));
            _device.ScriptRunner.LoadDeviceScriptFromFile(DeviceScriptType.Tare, Script("Tare.py"));
        }

        public void Dispose() => _device.Disable(false).Wait(5000);

        /// <summary>
        /// Builds a device that is not yet enabled, over a CAN layer that never reports port
        /// changes. The settings test also calls it to get a second device to reload into.
        /// </summary>
        private static SingleHiCap NewDevice()
        {
            var logger = new TraceDeviceLogger("HM800");
            var can = new CanCommunication(new NoDeviceChanges(), new CanCommunication.DefaultCanPortProvider(), logger);
            return new SingleHiCap(new DeviceScriptRunner("Single HiCap"), new CanModuleBuilder(can, logger), logger);
        }

        private string Script(string name) => Path.Combine(_pluginRoot, "Scripts", name);

        /// <summary>
        /// Walks up from this source file to the folder holding ELBELIA.sln and returns the plugin
        /// folder beside it.
        /// </summary>
        private static string PluginRoot([CallerFilePath] string sourceFile = "")
        {
            var dir = new DirectoryInfo(Path.GetDirectoryName(sourceFile));
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "ELBELIA.sln")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "010_ELBELIADevicesHM800");
        }

        /// <summary>
        /// Enabling runs the Initialization script. This helper fails the test unless Enable
        /// finishes within 20 seconds and the device reports itself enabled.
        /// </summary>
        private void Enable()
        {
            Assert.True(_device.Enable().Wait(20000));
            Assert.True(_device.IsEnabled);
        }

        [Fact]
        public void EnableValidatesTheModulesAndReadsTheirFirmwareVersion()
        {
            Enable();

            // The build 6.24 and the single load cell are the emulator's answers read while
            // enabling.
            Assert.Equal(new Version(6, 24), _device.AnalogModule.BuildVersion);
            Assert.Equal(1, _device.AnalogModule.LoadCellCount);
        }

        [Fact]
        public void EachOfThreePlotsInARowCollectsItsWeightAndMoisture()
        {
            // The Plot script is loaded before Enable, like the constructor's scripts, and a tare
            // runs before collection starts.
            _device.ScriptRunner.LoadCycleScriptFromFile(CycleScriptType.Plot, 1, Script("Plot.py"));
            Enable();
            _device.Tare();
            var errors = new List<string>();
            _device.ErrorOccurred += (s, e) => errors.Add(e.Message);
            var plotted = new AutoResetEvent(false);
            var values = new List<string>();
            // On each completed plot, reads the weight and moisture values at the same fixed
            // indices and then signals the loop. The emulator yields 5.5 and 15.5 each time.
            _device.PlotCompleted += (s, e) =>
            {
                values.Add(_device.GetPlotValue(_device.WeightDataSource, 1, 1, 0, 0) + "/" + _device.GetPlotValue(_device.MoistureDataSource, 1, 1, 0, 0));
                plotted.Set();
            };

            _device.StartCollection();
            for (var plot = 0; plot < 3; plot++)
            {
                _device.Cycle();
                Assert.True(plotted.WaitOne(15000));
                // Waiting for CurrentCycle to return to 0 ensures the previous cycle has ended
                // before Cycle is called again, so each plot is its own cycle.
                Assert.True(SpinWait.SpinUntil(() => _device.CurrentCycle == 0, 1000));
            }

            Assert.Equal(new[] { "5.5/15.5", "5.5/15.5", "5.5/15.5" }, values);
            Assert.Empty(errors);
        }

        [Fact]
        public void TareRunsTheTareScriptAndAFailedTareFailsItsResult()
        {
            Enable();
            _device.Tare();

            // A tare with LevelDetects fails on the emulator. The failure comes back through the
            // result, which signals its wait handle, reports no success and carries the exception.
            var failed = _device.AnalogModule.Tare(TareOption.LevelDetects);

            Assert.True(failed.CommandWaitHandle.WaitOne(5000));
            Assert.False(failed.CompletedSuccessfully);
            Assert.NotNull(failed.Exception);
        }

        [Fact]
        public void MoistureCurveIsRetrievedInThreeParts()
        {
            Enable();

            // Once the result completes, the assembled curve is named Corn and holds two moisture
            // points.
            var result = _device.AnalogModule.RetrieveMoistureCurve();

            Assert.True(result.CommandWaitHandle.WaitOne(5000));
            Assert.True(result.CompletedSuccessfully);
            Assert.Equal("Corn", _device.AnalogModule.MoistureCurve.Name);
            Assert.Equal(2, _device.AnalogModule.MoistureCurve.MoisturePoints.Count);
        }

        [Fact]
        public void SettingSurvivesASaveAndReloadOfHM800Settings()
        {
            // A unique temporary name keeps runs apart. The setting is written from this device
            // and loaded into a new one that was never enabled, and the file is deleted before the
            // assertion.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "-" + "HM800Settings.xml");
            _device.MinimumWeightThreshold = 1.25;
            HM800Settings.Serialize(path, HM800Settings.GetSettingsFromDevice(_device));

            var reloaded = NewDevice();
            HM800Settings.Deserialize(path).LoadAllSettings(reloaded);
            File.Delete(path);

            Assert.Equal(1.25, reloaded.MinimumWeightThreshold);
        }

        private sealed class NoDeviceChanges : IDeviceChangeNotifier
        {
            public event EventHandler<DeviceChangedEventArgs> DeviceChanged { add { } remove { } }
        }
    }
}
