/*
 * Runs the SCiO self-test calibrator that H2GatewayCalibrationProvider offers, on an emulated
 * gauge posing as an H3. EnableH3 builds a real H3GrainGage only to take its ScioModule, then
 * enables an H2 gauge on the emulator that carries that module and IH3GrainGage. RunToStep2 gets
 * past step 1, whose next state arrives by event rather than as a return value, and the tests then
 * step states by calling Transition. Every gauge built goes through Keep, so Dispose disables and
 * disposes each one.
 */
using System.Collections.Concurrent;
using ELBELIA.Devices;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.Plugin.H2;
using ELBELIA.Devices.VCG;
using ELBELIA.Devices.VCG.Calibration;
using ELBELIA.Devices.VCG.Emulator.H2;
using ELBELIA.Devices.VCG.Scio;
using Xunit;
using Resources = ELBELIA.Devices.VCG.Properties.Resources;

namespace ELBELIA.Tests.DevicePlugins;

/// <summary>
/// The SCiO self-test (part 001) as the H2 plugin's calibration provider (part 018) offers it for
/// an H3. An H3GrainGage is not enabled without its licence, so the gauge on the emulator is the
/// H2 under it seen as an H3: the gateway and its emulated SCiO answer the self-test.
/// </summary>
public sealed class ScioSelfTestTests : IDisposable
{
    /// <summary>
    /// No shipped folders are copied; only the root and the configuration are used.
    /// </summary>
    private readonly PluginFolder _folder = new("H2GrainGage");
    private readonly List<IDisposable> _devices = new();

    /// <summary>
    /// Disables each enabled device for up to 30 s before disposing it, in the order the devices
    /// were kept.
    /// </summary>
    public void Dispose()
    {
        foreach (var device in _devices)
        {
            if (device is Device { IsEnabled: true } enabled)
                enabled.Disable().Wait(TimeSpan.FromSeconds(30));
            device.Dispose();
        }
        _folder.Dispose();
    }

    /// <summary>
    /// An H2 gauge that passes as an H3 by holding a SCiO module it is given; the emulator is
    /// switched on in the constructor, before Load and Enable.
    /// </summary>
    private sealed class EmulatedH3 : H2GrainGage, IH3GrainGage
    {
        public EmulatedH3(string configurationRoot, string deviceRoot, ScioModule scio) : base(configurationRoot, deviceRoot)
        {
            ScioModule = scio;
            EnableEmulator = true;
        }

        public ScioModule ScioModule { get; }
        public bool IsScioCommunicationDisabled => false;
        public DeviceDispatcher Dispatcher { get; } = new();
        /// <summary>
        /// Reaches the first emulated gateway module behind the gauge's CAN port, so tests can set
        /// what the emulated SCiO answers.
        /// </summary>
        public EmulatedGatewayModule Gateway => ((H2GrainGageEmulator)CommandProcessor.CanPort).Modules.OfType<EmulatedGatewayModule>().First();
    }

    private sealed class H3WithoutScio : H3GrainGage
    {
        /// <summary>
        /// Drops the SCiO module the base constructor set, for the refusal test.
        /// </summary>
        public H3WithoutScio(string configurationRoot, string deviceRoot) : base(configurationRoot, deviceRoot) => ScioModule = null;
    }

    /// <summary>
    /// Each device gets its own folder under Devices/H2 with a Resources folder and the H2 scripts
    /// of part 018.
    /// </summary>
    private string DeviceRoot(string name)
    {
        var root = Path.Combine(_folder.Root, "Devices", "H2", name);
        Directory.CreateDirectory(Path.Combine(root, "Resources"));
        CopyScripts(Path.Combine(PluginFolder.RepoRoot, "018_ELBELIADevices", "Scripts", "H2"), Path.Combine(root, "Scripts"));
        return root;
    }

    private static void CopyScripts(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (var file in Directory.GetFiles(from, "*.py"))
            File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
    }

    private T Keep<T>(T device) where T : IDisposable
    {
        _devices.Add(device);
        return device;
    }

    private EmulatedH3 EnableH3()
    {
        // The H3 is never enabled; it only supplies a ScioModule, and is kept so Dispose releases
        // it.
        var scio = Keep(new H3GrainGage(Path.Combine(_folder.Root, "H3Config"), DeviceRoot("H3"))).ScioModule;
        var h3 = Keep(new EmulatedH3(Path.Combine(_folder.Root, "Config"), DeviceRoot("H2GrainGage"), scio));
        // Load runs before Enable, which must finish within 60 s.
        h3.Load();
        Assert.True(h3.Enable().Wait(TimeSpan.FromSeconds(60)));
        return h3;
    }

    /// <summary>
    /// Single fails the test unless the provider offers exactly one SCiO self-test calibrator.
    /// </summary>
    private ScioSelfTestCalibrator SelfTest(IH2GrainGage gauge) =>
        new H2GatewayCalibrationProvider(gauge, _folder.Configuration).Calibrators.OfType<ScioSelfTestCalibrator>().Single();

    /// <summary>Runs the start state and step 1, and returns the state the airlines' removal moved to.</summary>
    private static CalibrationState RunToStep2(ScioSelfTestCalibrator calibrator)
    {
        var step1 = calibrator.StartCalibration().Transition().NextState;
        Assert.IsType<Step1RemoveAirlines>(step1);
        var triggered = new BlockingCollection<CalibrationState>();
        // The handler is attached before Transition is called, so a transition raised at once is
        // still caught.
        step1.StateTransitionTriggered += (s, e) => triggered.Add(e.NextState);

        // Step 1 returns no transition; its next state arrives through the event within 10 s.
        Assert.Null(step1.Transition());
        Assert.True(triggered.TryTake(out var next, TimeSpan.FromSeconds(10)));
        return next;
    }

    [Fact]
    public void Self_test_runs_from_its_start_through_its_steps_to_a_passed_validation_on_the_emulator()
    {
        var state = RunToStep2(SelfTest(EnableH3()));
        var visited = new List<Type> { state.GetType() };

        // Steps until validation, failing with the transition's error text at the first transition
        // that carries one.
        while (state is not Step9Validate)
        {
            var transition = state.Transition();
            Assert.True(transition.ErrorMessage == null, transition.ErrorMessage);
            state = transition.NextState;
            visited.Add(state.GetType());
        }

        Assert.Null(state.Transition());
        Assert.Equal(Resources.SCiOSelfTest_ValidateMessage, state.Message);
        // The visited states skip steps 3 and 5, so those are passed within the transitions of
        // steps 2 and 4.
        Assert.Equal(new[] { typeof(Step2ShortenExposure), typeof(Step4SetLevel), typeof(Step6SetCoatedWhitePaper), typeof(Step7WaitForAlign), typeof(Step8Align), typeof(Step9Validate) }, visited);
    }

    [Fact]
    public void A_step_1_result_other_than_the_expected_one_ends_with_the_step_1_failure()
    {
        var h3 = EnableH3();
        // Set after enabling, so the emulated SCiO's reference reading is 900 when the self-test
        // reaches step 2.
        h3.Gateway.Scio.ReferenceReading = 900;

        // Step 2's transition is expected to end the test with no next state and the step 1
        // failure text.
        var transition = RunToStep2(SelfTest(h3)).Transition();

        Assert.Null(transition.NextState);
        Assert.Equal(Resources.SCiOSelfTest_Transition_1_Step_1_failed, transition.ErrorMessage);
    }

    [Fact]
    public void Calibration_wavelengths_out_of_order_end_the_self_test_before_the_align()
    {
        var h3 = EnableH3();
        // Not strictly increasing: index 2 (1440) is not above index 1 (1450), which the exception
        // message is expected to name.
        h3.Gateway.Scio.Wavelengths = new[] { 1350, 1450, 1440 };
        var state = RunToStep2(SelfTest(h3));

        CalibrationStateTransition transition;
        // Stops at the first transition without a next state, leaving state on the step that
        // failed and transition holding its error.
        while ((transition = state.Transition()).NextState != null)
            state = transition.NextState;

        Assert.IsType<Step6SetCoatedWhitePaper>(state);
        Assert.Equal(Resources.SCiOSelfTest_Transition_Calibration_wavelength_are_inconsistent, transition.ErrorMessage);
        Assert.Contains("[2]=1440 <= [1]=1450", transition.Exception.Message);
    }

    [Fact]
    public void A_gauge_without_a_SCiO_is_refused_at_the_start()
    {
        // The gauge is neither loaded nor enabled; StartCalibration checks for the SCiO before
        // anything else.
        var h3 = Keep(new H3WithoutScio(Path.Combine(_folder.Root, "Config"), DeviceRoot("H3")));

        var error = Assert.Throws<NotSupportedException>(() => SelfTest(h3).StartCalibration());

        Assert.Equal("SCiO sensor not detected", error.Message);
    }
}
