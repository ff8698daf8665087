/*
 * Checks the HM800 plugin's calibrators. One test builds a provider from a hand-written script in
 * a temporary device root. The others install the plugin's scripts, settings and calibrations and
 * create each model through its creator. They then either compare the offered calibrator names
 * with the configurations each model should name, or run every calibrator on the emulator. Run
 * drives a calibrator state by state, as the calibration screen does. VolumeOf picks the module
 * properties that a volume calibration sets and measures. Providers reaches a Double's two side
 * providers, or a single gauge's provider through a private field read by reflection.
 */
using System.Reflection;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Devices;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Scripting;
using ELBELIA.Plugins;
using ELBELIA.Tests.Plugins;
using Xunit;

namespace ELBELIA.Tests.DevicePlugins;

/// <summary>
/// The HM800 plugin's calibrations: the calibrator classes of the device's calibration scripts,
/// as the plugin ships them in its Calibration folder.
/// </summary>
public sealed class HM800CalibrationTests : IDisposable
{
    /// <summary>
    /// Each test instance gets a fresh temporary directory, and Dispose deletes it with everything
    /// inside.
    /// </summary>
    private readonly string _deviceRoot = Directory.CreateTempSubdirectory("hm800cal").FullName;

    public void Dispose() => Directory.Delete(_deviceRoot, true);

    /// <summary>
    /// Builds a Single HiCap by hand on a CAN connection rather than through a creator; the device
    /// is never enabled in this file.
    /// </summary>
    private static SingleHiCap NewDevice()
    {
        var logger = new TraceDeviceLogger("HM800");
        var can = new CanCommunication(Fake<IDeviceChangeNotifier>.Create(), new CanCommunication.DefaultCanPortProvider(), logger);
        return new SingleHiCap(new DeviceScriptRunner("Single HiCap"), new CanModuleBuilder(can, logger), logger);
    }

    [Fact]
    public void A_calibration_script_in_the_device_root_becomes_a_calibrator_and_a_missing_one_is_left_out()
    {
        Directory.CreateDirectory(Path.Combine(_deviceRoot, "Calibration"));
        // The script defines one calibration state, whose message uses the device's Name and which
        // cannot transition, and a calibrator class with the same name as the file.
        File.WriteAllText(Path.Combine(_deviceRoot, "Calibration", "SMCalibrator.py"),
            "class EmptyBucketState(CalibrationState):\n" +
            "    def __init__(self):\n" +
            "        self.Message = device.Name + ': empty the bucket'\n" +
            "    CanTransition = property(lambda self: False)\n" +
            "    def Transition(self):\n" +
            "        return None\n" +
            "\n" +
            "class SMCalibrator(object):\n" +
            "    TareOnCompletion = True\n" +
            "    def StartCalibration(self):\n" +
            "        return EmptyBucketState()\n" +
            "    def CancelCalibration(self):\n" +
            "        pass\n" +
            "    def CompleteCalibration(self):\n" +
            "        pass\n");
        var device = NewDevice();

        // Two configurations are requested, but only the analog SM one has a script in the device
        // root, so it alone becomes a calibrator.
        var provider = new HM800CalibratorProvider(device, device.Logger, _deviceRoot,
            CalibrationConfigurations.AnalogSMCalibration, CalibrationConfigurations.HiCapWeightCalibration);

        var calibrator = Assert.Single(provider.Calibrators);
        // A configuration is a tuple of three strings whose third item is the calibrator's display
        // name.
        Assert.Equal(CalibrationConfigurations.AnalogSMCalibration.Item3, calibrator.Name);
        Assert.True(calibrator.TareOnCompletion);
        Assert.False(calibrator.Advanced);
        var state = calibrator.StartCalibration();
        Assert.Equal(device.Name + ": empty the bucket", state.Message);
        // The state from the script cannot transition, so it would be the last state of a run.
        Assert.False(state.CanTransition);
    }

    /// <summary>The setting a volume calibration asks the sample's actual test weight in.</summary>
    private const string ActualTestWeight = "cal_actual_test_weight";

    /// <summary>
    /// The actual test weight the runs enter; each volume calibration's result is checked against
    /// it.
    /// </summary>
    private const double EnteredActualTestWeight = 60;

    /// <summary>
    /// Each row gives a creator and the CalibrationConfigurations fields it must offer, in order. A
    /// name that is no such field, like the demo's, stands as its own display text. The generic
    /// creators must offer none.
    /// </summary>
    [Theory]
    [InlineData(typeof(ClassicDeviceCreator), "AnalogSMCalibration", "ClassicWeightCalibration", "GHMTestWeightCalibration")]
    [InlineData(typeof(SingleHCGGDeviceCreator), "AnalogSMCalibration", "HiCapWeightCalibration")]
    [InlineData(typeof(TwinHCGGDeviceCreator), "AnalogSMCalibration", "HiCapWeightCalibration")]
    [InlineData(typeof(DoubleHiCapCreator), "AnalogSMCalibration", "HiCapWeightCalibration")]
    [InlineData(typeof(SingleBDSHCGGDeviceCreator), "AnalogSMCalibration", "HiCapWeightCalibration", "BDSSMCalibration", "BDSWeightCalibration", "BDSTestWeightCalibration")]
    [InlineData(typeof(TwinBDSHCGGDeviceCreator), "AnalogSMCalibration", "HiCapWeightCalibration", "BDSSMCalibration", "BDSWeightCalibration", "BDSTestWeightCalibration")]
    [InlineData(typeof(DoubleBdsCreator), "AnalogSMCalibration", "HiCapWeightCalibration", "BDSSMCalibration", "BDSWeightCalibration", "BDSTestWeightCalibration")]
    [InlineData(typeof(SingleH2DeviceCreator), "AnalogSMCalibration", "H2WeightCalibration", "H2TestWeightLoadCellCalibration", "H2TestWeightCalibration")]
    [InlineData(typeof(TwinH2DeviceCreator), "AnalogSMCalibration", "H2WeightCalibration", "H2TestWeightLoadCellCalibration", "H2TestWeightCalibration")]
    [InlineData(typeof(TripleH2DeviceCreator), "AnalogSMCalibration", "H2WeightCalibration", "H2TestWeightLoadCellCalibration", "H2TestWeightCalibration")]
    [InlineData(typeof(H2MiniDeviceCreator), "AnalogSMCalibration", "H2WeightCalibration", "H2TestWeightLoadCellCalibration", "H2TestWeightCalibration")]
    [InlineData(typeof(DoubleH2Creator), "AnalogSMCalibration", "HiCapWeightCalibration")]
    [InlineData(typeof(DemoCreator), "Test Calibrator")]
    [InlineData(typeof(GenericDeviceCreator))]
    [InlineData(typeof(GenericSubSamplerDeviceCreator))]
    public void Each_model_offers_every_calibration_its_creator_names(Type creatorType, params string[] calibrations)
    {
        // Each row gets its own installed plugin folder, disposed when the test ends.
        using var folder = InstalledPlugin(creatorType);
        // Activator needs a public parameterless constructor on every listed creator.
        var creator = (IPluginCreator)Activator.CreateInstance(creatorType)!;
        try
        {
            var device = creator.CreatePlugin(folder.Configuration);
            // A configuration's text, or the demo's own.
            var texts = calibrations.Select(name =>
                (typeof(CalibrationConfigurations).GetField(name)?.GetValue(null) as Tuple<string, string, string>)?.Item3 ?? name);

            Assert.All(Providers(creator, device), provider =>
                Assert.Equal(texts, provider.Provider.Calibrators.Select(calibrator => calibrator.Name)));
        }
        finally
        {
            // Destroyed in finally, so a failed assertion does not leave the plugin alive for
            // later tests.
            creator.DestroyPlugin();
        }
    }

    [Theory]
    [InlineData(typeof(ClassicDeviceCreator))]
    [InlineData(typeof(SingleHCGGDeviceCreator))]
    [InlineData(typeof(TwinHCGGDeviceCreator))]
    [InlineData(typeof(DoubleHiCapCreator))]
    [InlineData(typeof(SingleBDSHCGGDeviceCreator))]
    [InlineData(typeof(TwinBDSHCGGDeviceCreator))]
    [InlineData(typeof(DoubleBdsCreator))]
    [InlineData(typeof(SingleH2DeviceCreator))]
    [InlineData(typeof(TwinH2DeviceCreator))]
    [InlineData(typeof(TripleH2DeviceCreator))]
    [InlineData(typeof(H2MiniDeviceCreator))]
    [InlineData(typeof(DoubleH2Creator))]
    [InlineData(typeof(DemoCreator))]
    public void Every_calibration_of_a_model_runs_to_its_end_on_the_emulator(Type creatorType)
    {
        // The folder and creator are set up just as in the names test above.
        using var folder = InstalledPlugin(creatorType);
        var creator = (IPluginCreator)Activator.CreateInstance(creatorType)!;
        PlotCollector device = null;
        try
        {
            device = Enabled(creator, folder);
            foreach (var (gauge, provider) in Providers(creator, device))
            {
                // Unlike the names test, this one needs at least one calibrator, so the generic
                // creators are not among its rows.
                Assert.NotEmpty(provider.Calibrators);
                foreach (var calibrator in provider.Calibrators)
                {
                    // Read again before each calibrator, because a volume calibration changes this
                    // property and the next run starts from the new value.
                    var volume = VolumeOf(gauge);
                    var oldVolume = Convert.ToDouble(volume.Volume.Value);
                    var states = Run(calibrator);

                    // Any run that asked for the actual test weight in one of its states is
                    // treated as a volume calibration.
                    if (states.Any(state => state.SettingProperties.Any(setting => setting.Name == ActualTestWeight)))
                    {
                        // A volume calibration: the new volume is measured / actual * old, and stands on its module.
                        var measured = Convert.ToDouble(volume.Measured.Value);
                        Assert.True(measured > 0, $"{calibrator.Name}: no measured test weight");
                        // Worked example: with 66 measured and 60 entered, an old volume of 500
                        // becomes 66 / 60 * 500 = 550, compared to 3 decimal places.
                        Assert.Equal(measured / EnteredActualTestWeight * oldVolume, Convert.ToDouble(volume.Volume.Value), 3);
                    }
                    else if (creatorType != typeof(DemoCreator))
                    {
                        // A weight calibration: its proxy's load cell (or slope and motion) values arrived.
                        Assert.True(states.SelectMany(state => state.DataProperties)
                            .Any(property => property.Name.StartsWith("cal_") && property.Value is double value && value != 0),
                            $"{calibrator.Name}: no value arrived");
                    }
                }
            }
        }
        finally
        {
            // The wait is capped at 5 s, so a stuck device cannot hang cleanup.
            device?.Disable(false).Wait(5000);
            creator.DestroyPlugin();
            // The emulator path is static, so it is cleared for whichever test runs next.
            EmulatedCanPort.EmulatorFilePath = null;
        }
    }

    /// <summary>
    /// Runs a calibration as the calibration screen does: its start, then each state's settings
    /// entered and saved and its transition, each within the screen's 10 s, to the last state,
    /// then its completion. An error transition fails the run.
    /// </summary>
    private static List<CalibrationState> Run(ICalibrator calibrator)
    {
        // Starting on the thread pool lets the 10 s limit apply; a start that times out fails the
        // test instead of blocking it.
        var start = Task.Run(calibrator.StartCalibration);
        Assert.True(start.Wait(10000), $"{calibrator.Name}: start timed out");
        var states = new List<CalibrationState> { start.Result };
        // The loop stops at the first state that cannot transition, and that state is the last one
        // kept.
        while (states[^1].CanTransition)
        {
            var state = states[^1];
            foreach (var setting in state.SettingProperties)
            {
                // Each setting goes through its view model, so validation applies before Save; all
                // settings except the actual test weight are saved with the values they already
                // hold.
                var entry = DeviceSettingViewModel.GetViewModel(setting, null, null, null);
                if (setting.Name == ActualTestWeight)
                    entry.Value = EnteredActualTestWeight;
                Assert.False(entry.IsInvalid, $"{calibrator.Name}: {setting.Name} is invalid");
                entry.Save();
            }

            var transition = Task.Run(state.Transition);
            Assert.True(transition.Wait(10000), $"{calibrator.Name}: '{state.Message}' timed out");
            // On an error there is no usable next state, so the error fails the run here rather
            // than as a null state on the next pass.
            Assert.True(transition.Result.ErrorMessage == null, $"{calibrator.Name}: '{state.Message}' failed: {transition.Result.ErrorMessage}");
            states.Add(transition.Result.NextState);
        }

        // Completion comes once no state can transition; a start state that cannot transition is
        // completed at once.
        calibrator.CompleteCalibration();
        return states;
    }

    /// <summary>The module property a gauge's volume calibration sets, and its measured test weight.</summary>
    private static (DeviceProperty Volume, DeviceProperty Measured) VolumeOf(IHM800Device gauge) => gauge switch
    {
        BDSDevice bds => (bds.BDSModule.GetProperty(BDSModule.CupVolumePropertyName), bds.BDSModule.GetProperty(BDSModule.TestWeightPropertyName)),
        H2LegacyDevice h2 => (h2.DspModule.GetProperty(DspModule.TestWeightCupVolumePropertyName), h2.DspModule.GetProperty(DspModule.TestWeightPropertyName)),
        HM800Device analog => (analog.AnalogModule.GetProperty(AnalogModule.TestWeightVolumePropertyName), analog.AnalogModule.GetProperty(AnalogModule.GHMTestWeightPropertyName)),
        _ => throw new ArgumentOutOfRangeException(nameof(gauge)),
    };

    /// <summary>The plugin as the host installs it: its scripts, settings and calibrations.</summary>
    private static PluginFolder InstalledPlugin(Type creatorType) => new(creatorType.Name,
        ("010_ELBELIADevicesHM800/Scripts", "Scripts"), ("010_ELBELIADevicesHM800/Settings", "Settings"),
        ("010_ELBELIADevicesHM800/Calibration", "Calibration"));

    /// <summary>The creator's gauge, enabled on the emulator (the demo on its own simulated modules).</summary>
    private static PlotCollector Enabled(IPluginCreator creator, PluginFolder folder)
    {
        // The emulator path is set after creation and before Enable, which is the step that
        // reaches the emulator.
        var device = (PlotCollector)creator.CreatePlugin(folder.Configuration);
        // The emulator answers from the installed plugin's rule file.
        EmulatedCanPort.EmulatorFilePath = Path.Combine(folder.Root, "Devices", "Plugins", creator.GetType().Name, "Settings", "Emulator.xml");
        // A Double reaches the emulator through its left gauge's port name and the other models
        // through EnableEmulator; the demo gets neither and uses its own simulated modules.
        if (device is DoubleGrainGage twoGauges)
            twoGauges.LeftGrainGage.MessageProvider.PortName = "EMU";
        else if (creator is not DemoCreator)
            device.EnableEmulator = true;
        // Enable is given 30 s, and a timeout fails the test with this message.
        Assert.True(device.Enable().Wait(30000), "not enabled");
        return device;
    }

    /// <summary>Each gauge's calibration provider: a Double's two sides, or the creator's one.</summary>
    private static IEnumerable<(IHM800Device Gauge, ICalibratorProvider Provider)> Providers(IPluginCreator creator, object device) =>
        creator is DoubleHM800Creator twoSides
            ? new[] { ((IHM800Device)twoSides.Device.LeftGrainGage, (ICalibratorProvider)twoSides.LeftCalibrationProvider), (twoSides.Device.RightGrainGage, twoSides.RightCalibrationProvider) }
            : new[] { ((IHM800Device)device, (ICalibratorProvider)typeof(HM800DeviceCreatorBase)
                .GetField("_calibratorProvider", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(creator)) };

    [Fact]
    public void A_step_the_emulator_refuses_ends_in_a_transition_with_the_error_message()
    {
        var creator = new SingleHCGGDeviceCreator();
        using var folder = InstalledPlugin(creator.GetType());
        // The installed rules answer the empty-bucket step aborted (8), error 4: the load cells did not stabilize.
        var rules = Path.Combine(folder.Root, "Devices", "Plugins", creator.GetType().Name, "Settings", "Emulator.xml");
        var text = File.ReadAllText(rules);
        // Asserting the original reply first makes the test fail if the rules no longer hold it,
        // instead of running with the rules unchanged.
        Assert.Contains("<Reply>F30001</Reply>", text);
        // Only this test's installed copy is changed, and the change comes before the device is
        // enabled.
        File.WriteAllText(rules, text.Replace("<Reply>F30001</Reply>", "<Reply>F3000804</Reply>"));
        PlotCollector device = null;
        try
        {
            device = Enabled(creator, folder);
            var calibrator = Providers(creator, device).Single().Provider.Calibrators
                .Single(offered => offered.Name == CalibrationConfigurations.HiCapWeightCalibration.Item3);
            // The start state's transition is taken to reach the empty-bucket step, whose own
            // transition then meets the replaced reply.
            var emptyBucket = calibrator.StartCalibration().Transition().NextState;

            var transition = emptyBucket.Transition();

            // A refused step gives no next state, only the message mapped from the error code.
            Assert.Null(transition.NextState);
            Assert.Equal(ELBELIA.Devices.Properties.Resource.WeightCalibrator_GetExceptionForErrorCode_The_load_cells_did_not_stabilize_, transition.ErrorMessage);
            // The calibration is cancelled before the device is disabled and the creator destroyed
            // in finally.
            calibrator.CancelCalibration();
        }
        finally
        {
            device?.Disable(false).Wait(5000);
            creator.DestroyPlugin();
            EmulatedCanPort.EmulatorFilePath = null;
        }
    }
}
