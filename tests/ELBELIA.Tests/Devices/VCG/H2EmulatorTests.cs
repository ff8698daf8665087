/*
 * Builds an installed-style H2 layout in a temporary folder, enables an H2GrainGage on its
 * emulator there, and runs tests against it through harvest cycles, tare, moisture curves,
 * actuators, settings and weight calibration. EmulatedH2 creates the folders, copies the shipped
 * .py scripts from the repository, then loads and enables the device within 60 seconds. Disposing
 * it disables and disposes the device and deletes the folder unless KeepFiles is set; passing an
 * existing root reuses its Config, which the reload and trip source tests need. Other tests need
 * no device: they check emulator cyclic event filters, TimeoutProvider restarts, tilt settings,
 * firmware file loading and a script call after disable.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ELBELIA.Devices;
using ELBELIA.Devices.VCG;
using ELBELIA.Devices.VCG.Calibration;
using ELBELIA.Devices.VCG.Commands;
using Xunit;

namespace ELBELIA.Tests.Devices.VCG
{
    /// <summary>
    /// An H2GrainGage enabled on its own emulator, with the H2 scripts the plugin ships.
    /// </summary>
    public sealed class EmulatedH2 : IDisposable
    {
        /// <summary>
        /// A null root gives a new unique temp folder; an existing root keeps whatever its Config
        /// already holds.
        /// </summary>
        public EmulatedH2(string root = null)
        {
            // Guid format "N" gives 32 hex digits without hyphens, so each instance gets its own
            // folder.
            Root = root ?? Path.Combine(Path.GetTempPath(), "h2emu-" + Guid.NewGuid().ToString("N"));
            // The installed layout: the calibration videos are looked up beside the device and under HM800.
            var deviceRoot = Path.Combine(Root, "Devices", "H2", "H2GrainGage");
            var scripts = Path.Combine(deviceRoot, "Scripts");
            Directory.CreateDirectory(scripts);
            Directory.CreateDirectory(Path.Combine(deviceRoot, "Resources"));
            Directory.CreateDirectory(Path.Combine(Root, "Devices", "HM800", "Resources", "Videos"));
            // Scripts are copied from the repository on every construction, with overwrite on, so
            // a reused root gets them again.
            var shipped = Path.Combine(FindRepoRoot(), "018_ELBELIADevices", "Scripts", "H2");
            foreach (var file in Directory.GetFiles(shipped, "*.py"))
                File.Copy(file, Path.Combine(scripts, Path.GetFileName(file)), true);

            // EnableEmulator is set in the initializer, before Load and Enable read it.
            Device = new H2GrainGage(Path.Combine(Root, "Config"), deviceRoot) { EnableEmulator = true };
            Device.Load();
            // Task.Wait with a timeout returns false instead of throwing, so the timeout is turned
            // into an exception here.
            if (!Device.Enable().Wait(TimeSpan.FromSeconds(60)))
                throw new TimeoutException("The emulated H2 was not enabled in time.");
        }

        public string Root { get; }

        public H2GrainGage Device { get; }

        /// <summary>
        /// Walks up from the test output directory to the folder holding ELBELIA.sln.
        /// </summary>
        private static string FindRepoRoot()
        {
            var dir = AppContext.BaseDirectory;
            while (dir != null && !File.Exists(Path.Combine(dir, "ELBELIA.sln")))
                dir = Path.GetDirectoryName(dir);
            return dir ?? throw new DirectoryNotFoundException("ELBELIA.sln is not above " + AppContext.BaseDirectory);
        }

        /// <summary>
        /// Set by a test that reopens the same root after disposing this instance.
        /// </summary>
        public bool KeepFiles { get; set; }

        public void Dispose()
        {
            // Whether Disable finished within 30 seconds is not checked; disposal goes on either
            // way.
            Device.Disable().Wait(TimeSpan.FromSeconds(30));
            Device.Dispose();
            if (!KeepFiles)
                try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    public class H2EmulatorTests
    {

        [Fact]
        public void EnablesWithModulesValidatedAndFirmwareMet()
        {
            using var h2 = new EmulatedH2();

            Assert.True(h2.Device.IsEnabled);
            Assert.True(h2.Device.NodeState.IsOperational());
            Assert.True(H2GrainGage.FirmwareVersionRequirement.IsSatisfiedBy(h2.Device.DspModule.FirmwareVersion.Version));
        }

        [Fact]
        public void HarvestCycleReceivesWeightMoistureAndTestWeight()
        {
            using var h2 = new EmulatedH2();
            var received = new System.Collections.Concurrent.BlockingCollection<GrainGageCycleData>();
            // Events are queued because they may be raised on another thread.
            h2.Device.DataReceived += (s, e) => received.Add(e);
            h2.Device.CollectionMode = CollectionMode.Harvest;
            h2.Device.StartCollection();

            h2.Device.Cycle();

            GrainGageCycleData plot = null;
            // Takes events until a Plot arrives or no event comes for 30 seconds; events of other
            // types are skipped.
            while (plot == null && received.TryTake(out var data, TimeSpan.FromSeconds(30)))
                if (data.DataType == GrainGageDataType.Plot) plot = data;
            Assert.NotNull(plot);
            Assert.InRange(plot.Weight.Value, 7500, 8500);
            Assert.InRange(plot.Moisture.Value, 9, 11);
            Assert.NotNull(plot.TestWeight);
        }

        [Fact]
        public void SecondHarvestPlotAwaitsCycleDataWithoutTimeout()
        {
            using var h2 = new EmulatedH2();
            var plots = new System.Collections.Concurrent.BlockingCollection<GrainGageCycleData>();
            var errors = new System.Collections.Concurrent.ConcurrentQueue<string>();
            // Only Plot events are queued; each loop pass waits for one.
            h2.Device.DataReceived += (s, e) => { if (e.DataType == GrainGageDataType.Plot) plots.Add(e); };
            h2.Device.ErrorOccurred += (s, e) => errors.Enqueue(e.Caption);
            h2.Device.CollectionMode = CollectionMode.Harvest;
            h2.Device.StartCollection();

            // Plot 2 runs cycle 1: its cycle frames carry a sync where plot and cycle differ.
            for (var i = 0; i < 2; i++)
            {
                h2.Device.Cycle();
                Assert.True(plots.TryTake(out _, TimeSpan.FromSeconds(30)));
                // Only plot 2 counts: the first plot may run slow while the code is compiled on a cold start.
                if (i == 0) errors.Clear();
            }

            // Only errors raised during the second plot remain, after the clear in the first pass.
            Assert.Empty(errors);
        }

        [Fact]
        public void TareScriptStoresTheWeightTare()
        {
            using var h2 = new EmulatedH2();
            var tare = h2.Device.Commands.WeightSensor.WeightTare;
            // The tare is read before taring so the new value can be compared with it.
            tare.QueryAsync().Wait(5000);
            var before = tare.Value;
            var tared = false;
            h2.Device.Tared += (s, e) => tared = true;

            h2.Device.Tare();

            // Checked right after Tare returns with no wait, so the Tared event has to be raised
            // before Tare returns.
            Assert.True(tared);
            tare.QueryAsync().Wait(5000);
            Assert.NotEqual(before, tare.Value);
        }

        [Fact]
        public void MoistureCurveLoadedIntoTheGageReadsBack()
        {
            using var h2 = new EmulatedH2();
            var commands = h2.Device.Commands.MoistureCurve;
            var curve = new MoistureCurve("Wheat 2026", 22.5) { TemperatureCoefficient = 0.1, SampleCount = 3 };
            curve.MoisturePoints.Add(new MoisturePoint(10, 1.2));
            curve.MoisturePoints.Add(new MoisturePoint(20, 2.4));
            curve.ConstituentOffsets.Add("Protein", 1.5);

            var load = commands.LoadMoistureCurve(curve);
            // Loading is given 30 seconds; the result is then checked, since Wait alone does not
            // fail the test.
            load.Wait(true, 30000);
            Assert.True(load.CompletedSuccessfully, load.Exception?.Message);
            var retrieve = commands.RetrieveMoistureCurve(null);
            retrieve.Wait(true, 10000);
            Assert.True(retrieve.CompletedSuccessfully, retrieve.Exception?.Message);

            var read = commands.MoistureCurve;
            Assert.Equal("Wheat 2026", read.Name);
            // The third argument is a precision in decimal places, so 22.5 must match after
            // rounding to three decimals.
            Assert.Equal(22.5, read.CalibrationTemperature, 3);
            Assert.Equal(3, read.SampleCount);
            // Points are compared as tuples of moisture and voltage, in the order they were added.
            Assert.Equal(new[] { (10.0, 1.2), (20.0, 2.4) }, read.MoisturePoints.Select(p => (p.Moisture, p.Voltage)));
            Assert.Equal(1.5, read.ConstituentOffsets["Protein"], 3);
        }

        [Fact]
        public void ActuatorOpensAndCloses()
        {
            using var h2 = new EmulatedH2();
            var actuator = h2.Device.Actuators.Get(ActuatorRole.TopGate);

            actuator.Open().Wait(5000);
            // SpinUntil polls the state until it holds or 5000 ms pass, returning false on
            // timeout.
            Assert.True(SpinWait.SpinUntil(() => actuator.IsOpen, 5000));
            actuator.Close().Wait(5000);
            Assert.True(SpinWait.SpinUntil(() => actuator.IsClosed, 5000));
        }

        [Fact]
        public void ActuatorMappingsAreListedAmongTheSettings()
        {
            using var h2 = new EmulatedH2();

            Assert.True(h2.Device.HasSetting(h2.Device.VcgCommands.ActuatorMapping.TopGate));
        }

        [Fact]
        public void TwinTripSourceChosenByTheUserIsKeptOnEnable()
        {
            var root = Path.Combine(Path.GetTempPath(), "h2emu-" + Guid.NewGuid().ToString("N"));
            // Config is created and Emulator.xml written before EmulatedH2 starts, so the device
            // is enabled on this stored gateway state.
            Directory.CreateDirectory(Path.Combine(root, "Config"));
            // A twin gateway whose trip source was set to Left.
            File.WriteAllText(Path.Combine(root, "Config", "Emulator.xml"),
                "<EmulatorStorage><General /><Modules><Module Name=\"Gateway\">" +
                "<Property Name=\"GrainGageType\">3</Property><Property Name=\"LevelTripSource\">1</Property>" +
                "</Module></Modules></EmulatorStorage>");
            using var h2 = new EmulatedH2(root);
            var tripSource = h2.Device.Commands.LevelSensor.LevelTripSource;

            // Polls for up to 3000 ms until a query succeeds with a value other than Left; the
            // assert then requires Left, so the test passes only if no value other than Left
            // appears in that window.
            SpinWait.SpinUntil(() => tripSource.QueryAsync().Wait(5000) && tripSource.Value != LevelSensorSdoCommands.TripTrigger.Left, 3000);

            Assert.Equal(GrainGageType.Twin, h2.Device.GrainGageType);
            Assert.Equal(LevelSensorSdoCommands.TripTrigger.Left, tripSource.Value);
        }

        [Fact]
        public void TriggeredCyclicEventRunsOnlyWhenItsFilterAllows()
        {
            using var module = new FilteredEventsModule();

            // Both actions are registered under event 1, so one trigger reaches both, and only the
            // filter decides which runs.
            module.Trigger();

            // Allowed must be 1 and Refused 0.
            Assert.Equal((1, 0), (module.Allowed, module.Refused));
        }

        private sealed class FilteredEventsModule : global::ELBELIA.Devices.VCG.Emulator.EmulatorModule<global::ELBELIA.Devices.VCG.Emulator.Emulator>
        {
            public FilteredEventsModule() : base("Filtered", 1, null, null)
            {
                // Two actions under the same id 1: this one's filter returns true, the next one's
                // returns false.
                RegisterCyclicEvent(1, () => Allowed++, 60000, () => true);
                RegisterCyclicEvent(1, () => Refused++, 60000, () => false);
            }

            public int Allowed { get; private set; }

            public int Refused { get; private set; }

            public void Trigger() => TriggerCyclicEvent(1, true);
        }

        [Fact]
        public void SubscriberThatThrowsDoesNotStopLaterPlotEvents()
        {
            using var h2 = new EmulatedH2();
            var plots = new System.Collections.Concurrent.BlockingCollection<GrainGageCycleData>();
            h2.Device.DataReceived += (s, e) => { if (e.DataType == GrainGageDataType.Plot) plots.Add(e); };
            // This subscriber throws on every cycle start; both plots must still arrive.
            h2.Device.VcgCommands.H2StateInfo.VCGCycleStart += (s, e) => throw new InvalidOperationException("subscriber failed");
            h2.Device.CollectionMode = CollectionMode.Harvest;
            h2.Device.StartCollection();

            for (var i = 0; i < 2; i++)
            {
                h2.Device.Cycle();
                Assert.True(plots.TryTake(out _, TimeSpan.FromSeconds(30)));
            }
        }

        [Fact]
        public void TimeoutRestartedWithZeroFiresOnlyOnce()
        {
            var fired = 0;
            // Counted with Interlocked, since the event may fire on another thread.
            var timeout = new global::ELBELIA.Devices.VCG.Commands.TimeoutProvider();
            timeout.TimeoutOccurred += (s, e) => Interlocked.Increment(ref fired);

            timeout.Start(200);
            // Restarting at once with zero, before the 200 ms start elapses; after 600 ms exactly
            // one timeout must have fired.
            timeout.Start(0);
            Thread.Sleep(600);

            Assert.Equal(1, fired);
        }

        [Fact]
        public void SettingIsReadBackAfterSaveAndReload()
        {
            string root;
            double changed;
            // KeepFiles leaves the root on disk when this instance is disposed, so it can be
            // reopened below.
            using (var h2 = new EmulatedH2() { KeepFiles = true })
            {
                root = h2.Root;
                var setting = h2.Device.Commands.WeightSensor.WeightTareWarningThreshold;
                // Adding 100 makes the saved value differ from the one the device started with.
                changed = setting.Value + 100;
                setting.SetValue(changed);
                h2.Device.SaveSettings();
            }

            // The same root makes the new instance load the settings saved above.
            using var reloaded = new EmulatedH2(root);
            Assert.Equal(changed, reloaded.Device.Commands.WeightSensor.WeightTareWarningThreshold.Value);
        }

        [Fact]
        public void WeightCalibrationRunsItsStatesToNewCoefficients()
        {
            using var h2 = new EmulatedH2();
            var weight = h2.Device.Commands.WeightSensor;
            // Stale values on the host side: the summary state must read the gateway's new ones.
            weight.LoadCell1Coefficient.TrySetValue(2.5);
            weight.LoadCell2Coefficient.TrySetValue(2.5);
            var calibration = new GatewayWeightCalibration(h2.Device);

            var state = calibration.StartCalibration();
            // The first state's first setting is the calibration weight.
            state.SettingProperties[0].SetValue(5000.0);
            var states = 0;
            // Transitions until a state can go no further; each transition must succeed, and five
            // are expected before the final RemoveWeightState.
            while (state.CanTransition)
            {
                var transition = state.Transition();
                Assert.Null(transition.Exception);
                state = transition.NextState;
                states++;
            }
            calibration.CompleteCalibration();

            Assert.IsType<GatewayWeightCalibration.RemoveWeightState>(state);
            Assert.Equal(5, states);
            // Both coefficients were set to 2.5 above, so 1.0 can only come from the calibration.
            Assert.Equal(1.0, weight.LoadCell1Coefficient.Value);
            Assert.Equal(1.0, weight.LoadCell2Coefficient.Value);
        }

        [Fact]
        public void TiltSettingsReadCxAndCzFromTheirOwnEntries()
        {
            var settings = new H2Settings { Settings = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<H2Settings.Setting>>() };
            foreach (var property in typeof(DspTiltSettings).GetProperties().Where(p => p.PropertyType == typeof(double)))
                settings.Set("DspTiltSettingsModule", property.Name, "0");
            settings.Set("DspTiltSettingsModule", nameof(DspTiltSettings.ModuleCx), "1");
            // Cx and Cz get different values, so a read from the wrong entry would not pass both
            // asserts.
            settings.Set("DspTiltSettingsModule", nameof(DspTiltSettings.ModuleCz), "3");

            var tilt = DspTiltSettings.GetFromH2Settings(settings);

            Assert.Equal(1.0, tilt.ModuleCx);
            Assert.Equal(3.0, tilt.ModuleCz);
        }

        [Fact]
        public void FirmwareFileEndingWithALineBreakLoads()
        {
            var directory = Path.Combine(Path.GetTempPath(), "vcgfw-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            try
            {
                var tag = ":INFOTAG:Wed Mar  1 10:00:00 2023PROD:1SUBP:1MAJV:7MINV:2PATCHV:3BDATE:Mar  1 2023BTIME:10:00:00BTYPE:5";
                // ":INFOTAG:" is nine characters long, so the tag is padded to 133 and the closing
                // marker brings it to 142.
                tag = tag.PadRight(142 - ":INFOTAG:".Length) + ":INFOTAG:";
                var path = Path.Combine(directory, "gateway-7.2.enc");
                // The hex text after the tag becomes the seven bytes asserted below; the trailing
                // CRLF must add nothing.
                File.WriteAllText(path, tag + "0002AABB0001CC\r\n");

                var firmware = VCGFirmware.FromFile(path);

                Assert.Equal(new byte[] { 0x00, 0x02, 0xAA, 0xBB, 0x00, 0x01, 0xCC }, firmware.Data);
                Assert.Equal(2, firmware.GetFrames().Count);
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void PlotDataRequestWithoutACycleStartEndsAtItsTimeout()
        {
            using var h2 = new EmulatedH2();
            // The control is created while the device is enabled, then the device is disabled, so
            // no cycle start can come.
            var control = new H2PythonControlModule.H2Control(h2.Device, h2.Device.Logger);
            h2.Device.Disable().Wait(TimeSpan.FromSeconds(30));

            // Runs on the thread pool so a blocking call cannot hang the test thread.
            var call = System.Threading.Tasks.Task.Run(() => control.get_plot_data(false, 1000));

            // The empty continuation turns a faulted task into a successful one, so Wait does not
            // throw and only the 20 second bound is checked.
            Assert.True(call.ContinueWith(t => { }).Wait(TimeSpan.FromSeconds(20)));
            // Task.Exception is an AggregateException, so the ScriptException is its inner
            // exception.
            Assert.IsType<global::ELBELIA.Devices.Scripting.ScriptException>(call.Exception?.InnerException);
        }
    }
}
