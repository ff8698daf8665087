/*
 * Tests the service tool's device layer against emulated CAN buses, along with command-line
 * parsing and the setting view models. EmulatorPortManager opens the given port on the first
 * GetPort if it is closed, then returns a handle to that same port on every call. This way each
 * module talks to the emulator its fixture created. One fixture drives a DSP module over a grain
 * gage emulator that keeps its files in a temporary folder; the firmware read there decides which
 * command set the interface uses. Another fixture drives an analog module over an emulated port
 * configured from an XML file, found by walking up from this source file to the solution root.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.VCG;
using ELBELIA.Devices.VCG.Emulator.H2;
using ELBELIA.ServiceApp;
using ELBELIA.ServiceApp.ViewModel;
using Xunit;

namespace ELBELIA.Tests.ServiceApp
{
    /// <summary>Hands the tool's modules one emulated bus, opened on first use.</summary>
    internal sealed class EmulatorPortManager : ICanPortManager
    {
        private readonly ICanPort _port;

        public EmulatorPortManager(ICanPort port) => _port = port;

        public PortHandle GetPort()
        {
            // Opening only when the port is closed lets repeated calls share one open port.
            if (!_port.IsOpen)
                _port.Open();
            return new PortHandle(_port, null);
        }

        /// <summary>
        /// Completes synchronously by reusing GetPort.
        /// </summary>
        public Task<PortHandle> GetPortAsync() => Task.FromResult(GetPort());
    }

    /// <summary>The service tool's DSP module (0x30) on the H2 emulator of part 001.</summary>
    public sealed class VcgServiceTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "svcemu-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The emulator also serves as the CAN port, and it keeps its files under _root, which
        /// Dispose deletes after closing the emulator.
        /// </summary>
        private readonly H2GrainGageEmulator _bus;
        private readonly DspInterface _dsp;

        public VcgServiceTests()
        {
            var logger = new TraceDeviceLogger("ServiceApp");
            _bus = new H2GrainGageEmulator(_root, logger);
            _dsp = new DspInterface(0x30, new EmulatorPortManager(_bus), logger);
        }

        public void Dispose()
        {
            _bus.Dispose();
            try { Directory.Delete(_root, true); } catch (IOException) { }
        }

        [Fact]
        public async Task FirmwareVersionOfA7SeriesModuleAddsThePatchAndSelectsTheVcgCommands()
        {
            // UseVcg starts false; only the firmware read below switches it.
            Assert.False(_dsp.UseVcg);

            var version = await _dsp.RefreshFirmwareVersion();

            Assert.Equal(7, version.Major);
            // Major version 7 is expected to select the newer command set, so Commands must now be
            // the same object as VcgCommands.
            Assert.Equal(0xFF, version.Build);
            Assert.False(_dsp.InBootLoader);
            Assert.True(_dsp.UseVcg);
            Assert.Same(_dsp.VcgCommands, _dsp.Commands);
        }

        [Fact]
        public async Task ASerialReadTheDspDoesNotAnswerFails()
        {
            // The emulator does not answer the serial request, so the call ends in a timeout
            // exception instead of returning a value.
            await Assert.ThrowsAsync<DeviceCommandTimedOutException>(() => _dsp.RefreshSerial());
        }

        [Fact]
        public async Task GrainGageTypeIsReadFromTheGateway()
        {
            // These tests read the firmware first, so the interface has chosen its command set
            // before the query.
            await _dsp.RefreshFirmwareVersion();

            Assert.Equal(GrainGageType.Classic, await _dsp.RetrieveGrainGageType());
        }

        [Fact]
        public async Task ChassisCoefficientsAreStoredAndReadBack()
        {
            await _dsp.RefreshFirmwareVersion();
            // A fresh emulator returns the default coefficients before anything is stored.
            Assert.Equal(ChassisCoefficients.Default, await _dsp.RetrieveChassisCoefficients());

            var stored = new ChassisCoefficients(0.5, 1, 2, 3, 0.25, 4, 5, 6);
            await _dsp.StoreChassisCoefficients(stored);

            Assert.Equal(stored, await _dsp.RetrieveChassisCoefficients());
        }

        [Fact]
        public void ALegacyStoreKeepsTheStoredChassisCoefficients()
        {
            var stored = new ChassisCoefficients(0.5, 1, 2, 3, 0.25, 4, 5, 6);
            // Uses the legacy command object directly, with no firmware read, and reads the values
            // back from its Coefficients property.
            _dsp.LegacyCommands.ChassisCoefficients.Store(stored);

            Assert.Equal(stored, _dsp.LegacyCommands.ChassisCoefficients.Coefficients);
        }

        [Fact]
        public async Task ModuleCoefficientsAreStoredAndReadBack()
        {
            await _dsp.RefreshFirmwareVersion();

            var stored = ModuleCoefficients.Default;
            // Dz is changed, so the round trip is checked with a value that differs from the
            // default.
            stored.Dz = 2.5;
            await _dsp.StoreModuleCoefficients(stored);

            Assert.Equal(stored, await _dsp.RetrieveModuleCoefficients());
        }

        [Fact]
        public async Task CanTerminationAndSettingsBackupNeedA7SeriesFirmware()
        {
            // Without a firmware read, the interface has not selected the series 7 commands, so
            // all three calls are expected to throw.
            await Assert.ThrowsAsync<InvalidOperationException>(() => _dsp.RetrieveCanTerminationEnabled());
            await Assert.ThrowsAsync<InvalidOperationException>(() => _dsp.StoreCanTerminationEnabled(true));
            await Assert.ThrowsAsync<InvalidOperationException>(() => _dsp.BackupSettings(Stream.Null));
        }
    }

    /// <summary>The service tool's analog module (0x30) on the HM800 emulator of part 020.</summary>
    public sealed class HM800ServiceTests : IDisposable
    {
        private readonly ICanPort _bus;
        private readonly ModuleInterface _module;

        public HM800ServiceTests()
        {
            var logger = new TraceDeviceLogger("ServiceApp");
            // The emulated port's behaviour comes from the XML file that EmulatorFile locates.
            _bus = new CanCommunication.DefaultCanPortProvider().GetEmulatedPort(null, logger, EmulatorFile());
            _module = new ModuleInterface(HM800ModuleAddresses.Analog, new EmulatorPortManager(_bus), logger);
        }

        public void Dispose() => _bus.Dispose();

        /// <summary>
        /// CallerFilePath supplies this source file's compile-time path. The loop climbs
        /// directories until one holds the solution file and builds the emulator settings path from
        /// there, so these tests need a checkout that contains that solution file.
        /// </summary>
        private static string EmulatorFile([CallerFilePath] string sourceFile = "")
        {
            var dir = new DirectoryInfo(Path.GetDirectoryName(sourceFile));
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "ELBELIA.sln")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "010_ELBELIADevicesHM800", "Settings", "Emulator.xml");
        }

        [Fact]
        public async Task SerialIsReadWithTheLegacyCommand()
        {
            // The serial is read with the legacy commands, and Commands must be that same legacy
            // object.
            Assert.Equal("HM800001", await _module.RefreshSerial());
            Assert.Same(_module.LegacyCommands, _module.Commands);
        }

        [Fact]
        public async Task FirmwareVersionOfA6SeriesModuleIsItsBuildVersion()
        {
            // For this series, the firmware version is the module's build version, expected to be
            // 6.24.
            Assert.Equal(new Version(6, 24), await _module.RefreshFirmwareVersion());
        }

        [Fact]
        public async Task ASerialLongerThanEightCharactersIsRefused()
        {
            // Ten characters exceed the eight-character limit, so SetSerial throws
            // ArgumentException.
            await Assert.ThrowsAsync<ArgumentException>(() => _module.SetSerial("HM80000123"));
        }
    }

    public class ServiceAppRulesTests
    {
        [Fact]
        public void CommandLineFlagsAreCaseInsensitiveAndCollectTheirParameters()
        {
            // A leading file name is followed by flags. -gg appears twice and its values
            // accumulate, while -nv is followed directly by nothing and gets no parameters.
            var args = new CommandLineArgs(new[] { "file.gg", "-U", "metric", "-gg", "C:\\gg", "-gg", "D:\\gg", "-nv" });

            // Lowercase lookups still find the uppercase -U.
            Assert.True(args.HasFlag("-u"));
            Assert.Equal(new[] { "metric" }, args.GetParameters("-u"));
            Assert.Equal(new[] { "C:\\gg", "D:\\gg" }, args.GetParameters("-gg"));
            Assert.Empty(args.GetParameters("-nv"));
            Assert.False(args.HasFlag("-ss"));
        }

        [Fact]
        public void AnEditedSettingHasChangesUntilSavedOrReset()
        {
            var setting = new EnumInputViewModel<GrainGageType>("GrainGage Type", GrainGageType.Classic);
            // Counts every HasChanges flip: edit (true), reset (false), edit again (true), save
            // (false), which gives 4.
            var flips = 0;
            setting.HasChangesChanged += (s, e) => flips++;

            // Any value other than the saved Classic makes the setting dirty.
            var other = setting.Values.First(v => v != GrainGageType.Classic);
            setting.Value = other;
            Assert.True(setting.HasChanges);

            setting.Reset();
            Assert.False(setting.HasChanges);

            setting.Value = other;
            setting.UpdateSaved();
            Assert.False(setting.HasChanges);
            Assert.Equal(4, flips);
        }

        [Fact]
        public void EditingAModuleCoefficientRefreshesTheResetButton()
        {
            var coefficients = new ModuleCoefficientsInputViewModel("Module", ModuleCoefficients.Default);
            var refreshed = 0;
            coefficients.ResetCommand.CanExecuteChanged += (s, e) => refreshed++;

            // One edit must raise CanExecuteChanged exactly once and enable Reset.
            coefficients.Dz = 2.5;

            Assert.True(coefficients.ResetCommand.CanExecute(null));
            Assert.Equal(1, refreshed);
        }

        [Fact]
        public void ResettingEditedModuleCoefficientsRefreshesTheirFields()
        {
            var coefficients = new ModuleCoefficientsInputViewModel("Module", ModuleCoefficients.Default);
            coefficients.Ax = 2.5;
            var raised = new System.Collections.Generic.List<string>();
            // Subscribed after the edit, so only the reset's notifications are recorded.
            coefficients.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            coefficients.Reset();

            Assert.Equal(ModuleCoefficients.Default.Ax, coefficients.Ax);
            // A null or empty name, which means every property changed, is accepted as well as the
            // Ax name.
            Assert.Contains(raised, name => string.IsNullOrEmpty(name) || name == nameof(coefficients.Ax));
        }

        [Fact]
        public void ModuleCoefficientsReadFromTheModuleRefreshTheirFields()
        {
            var coefficients = new ModuleCoefficientsInputViewModel("Module", ModuleCoefficients.Default);
            // Ax is changed, so the values read from the module differ from the ones the view
            // model started with.
            var read = ModuleCoefficients.Default;
            read.Ax = 2.5;
            var raised = new System.Collections.Generic.List<string>();
            coefficients.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // UpdateSaved takes the module's values as the new saved state, and the fields must
            // both change and notify.
            coefficients.UpdateSaved(read);

            Assert.Equal(2.5, coefficients.Ax);
            Assert.Contains(raised, name => string.IsNullOrEmpty(name) || name == nameof(coefficients.Ax));
        }
    }
}
