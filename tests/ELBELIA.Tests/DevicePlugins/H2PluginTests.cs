/*
 * Creates H2 grain gauges through their plugin creators from a temporary installed plugin folder
 * and runs them on the emulator. All tests in the class share one creator field. Dispose disables
 * any device that was enabled, destroys the current creator's plugin and deletes the folder. The
 * tests cover these cases: enabling and the firmware requirement, a harvest set up through the
 * creator that yields a plot weight, refusal of a moisture harvest without a calibration, the H3
 * creator's licence refusal, and the W1 creator's own image.
 */
using System.Collections.Concurrent;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using ELBELIA.Devices.Plugin.H2;
using ELBELIA.Devices.Plugin.H3;
using ELBELIA.Devices.Plugin.W1;
using ELBELIA.Devices.VCG;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Services;
using ELBELIA.Tests.Plugins;
using log4net.Appender;
using log4net.Layout;
using Xunit;
using AltaResource = ELBELIA.Alta.Properties.Resource;

namespace ELBELIA.Tests.DevicePlugins;

/// <summary>
/// The H2 plugin (part 018) and the W1 plugin built on it (part 006) creating their gauge from an
/// installed plugin folder with the H2 scripts the plugin ships, on the H2 emulator.
/// </summary>
public sealed class H2PluginTests : IDisposable
{
    /// <summary>
    /// The folder is given the H2 scripts under Scripts, and its Configuration is what each creator
    /// here is handed.
    /// </summary>
    private readonly PluginFolder _folder = new("H2GrainGage", ("018_ELBELIADevices/Scripts/H2", "Scripts"));
    /// <summary>
    /// Not readonly, because two tests swap in another creator; Dispose destroys whichever one is
    /// current.
    /// </summary>
    private H2GrainGageDeviceCreator _creator = new();
    /// <summary>
    /// Set in CreateAndEnable before Enable is awaited; tests that create a device without that
    /// method leave it null, so Dispose skips the disable.
    /// </summary>
    private H2GrainGage _device;

    public H2PluginTests()
    {
        // The installed layout: calibration videos are looked up under HM800 beside the device.
        Directory.CreateDirectory(Path.Combine(_folder.Root, "Devices", "HM800", "Resources", "Videos"));
        // The constructor runs once for each test, so the appender setup below must tolerate being
        // run again.
        ConfigureDiagnosticsLog();
    }

    public void Dispose()
    {
        // The plugin host disables a plugin before it destroys it.
        _device?.Disable().Wait(TimeSpan.FromSeconds(30));
        _creator.DestroyPlugin();
        _folder.Dispose();
    }

    /// <summary>
    /// The program's log4net configuration gives the "Diagnostics" logger the appender the
    /// plugin's diagnostic and calibration logs are copied from.
    /// </summary>
    private static void ConfigureDiagnosticsLog()
    {
        // The cast reaches the log4net hierarchy logger behind the wrapper, so an appender can be
        // attached in code.
        var logger = (log4net.Repository.Hierarchy.Logger)log4net.LogManager.GetLogger(typeof(DiagnosticLogger).Assembly, "Diagnostics").Logger;
        // Tests may construct this class on parallel threads; the lock and the name check keep the
        // appender from being added twice.
        lock (logger)
        {
            if (logger.GetAppender("DiagnosticAppender") != null) return;
            var appender = new RollingFileAppender
            {
                Name = "DiagnosticAppender",
                File = Path.Combine(Path.GetTempPath(), "elbelia-tests-diagnostics", "Diagnostics.csv"),
                Layout = new PatternLayout("%message%newline"),
            };
            // ActivateOptions applies the properties set above; log4net appenders need it before
            // use.
            appender.ActivateOptions();
            logger.AddAppender(appender);
        }
    }

    private H2GrainGage CreateAndEnable()
    {
        var device = (H2GrainGage)_creator.CreatePlugin(_folder.Configuration);
        device.EnableEmulator = true;
        _device = device;
        // Wait returns false if Enable has not finished within 60 s, which fails the test instead
        // of hanging it.
        Assert.True(device.Enable().Wait(TimeSpan.FromSeconds(60)));
        return device;
    }

    [Fact]
    public void Creator_builds_the_gauge_from_the_plugin_folder_and_it_enables_on_the_emulator()
    {
        var device = CreateAndEnable();

        Assert.True(device.IsEnabled);
        Assert.True(H2GrainGage.FirmwareVersionRequirement.IsSatisfiedBy(device.DspModule.FirmwareVersion.Version));
    }

    [Fact]
    public void Harvest_set_up_through_the_plugin_receives_the_plot_weight()
    {
        var device = CreateAndEnable();
        var payload = new HarvestSetupPayload(device, null, null, false) { CollectionMode = CollectionMode.Harvest };
        // Moisture is left off; the refusal test shows that turning it on needs a chamber
        // calibration.
        payload.EnableDataSource("Weight");
        payload.EnableDataSource("TestWeight");
        // The event may fire on another thread, and the blocking collection hands each item to the
        // test thread.
        var received = new BlockingCollection<GrainGageCycleData>();
        device.DataReceived += (s, e) => received.Add(e);

        _creator.HarvestSetup.ConfigureHarvest(Fake<IMapSettingStore>.Create(), payload, _ => { });
        device.CollectionMode = CollectionMode.Harvest;
        device.StartCollection();
        device.Cycle();

        GrainGageCycleData plot = null;
        // Data of other types can arrive first, so the loop keeps taking items until a Plot item
        // comes or 30 s pass with nothing.
        while (plot == null && received.TryTake(out var data, TimeSpan.FromSeconds(30)))
            if (data.DataType == GrainGageDataType.Plot) plot = data;
        Assert.NotNull(plot);
        Assert.InRange(plot.Weight.Value, 7500, 8500);
    }

    [Fact]
    public void Moisture_harvest_is_refused_without_a_chamber_calibration()
    {
        // The device is created but never enabled, so the refusal comes from the harvest setup
        // checks alone.
        var device = (H2GrainGage)_creator.CreatePlugin(_folder.Configuration);
        var payload = new HarvestSetupPayload(device, null, null, false) { CollectionMode = CollectionMode.Harvest };
        payload.EnableDataSource("Moisture");

        // CanResume and ConfigureHarvest refuse the same payload, each with its own resource
        // message.
        Assert.False(_creator.HarvestSetup.CanResume(Fake<IMapSettingStore>.Create(), payload, out var message));
        Assert.Equal(AltaResource.NoMoistureCurveAvailableError, message);
        var error = Assert.Throws<InvalidOperationException>(() => _creator.HarvestSetup.ConfigureHarvest(Fake<IMapSettingStore>.Create(), payload, _ => { }));
        Assert.Equal(AltaResource.HarvestEnable_CurveNotConfiguredErrorMessage, error.Message);
    }

    [Fact]
    public void H3_creator_refuses_the_gauge_without_a_licence()
    {
        // Dispose will now destroy this creator instead of the H2 one.
        _creator = new H3PluginCreator();

        Assert.Throws<PluginNotLicensedException>(() => _creator.CreatePlugin(_folder.Configuration));
    }

    [Fact]
    public void W1_creator_makes_an_H2_gauge_shown_with_its_own_image()
    {
        // The H2 creator is destroyed before it is replaced, because Dispose only reaches the
        // current creator.
        _creator.DestroyPlugin();
        _creator = new W1PluginCreator();
        // Empty image files are enough, since the test checks only which path the device reports.
        var resources = Directory.CreateDirectory(_folder.Configuration.ResourceRoots[0]).FullName;
        File.WriteAllBytes(Path.Combine(resources, "1910_Melbevo_App_Logos2_192a.png"), Array.Empty<byte>());
        File.WriteAllBytes(Path.Combine(resources, "H2Gateway.png"), Array.Empty<byte>());

        var device = (H2GrainGage)_creator.CreatePlugin(_folder.Configuration);

        Assert.Equal(Path.Combine(resources, "1910_Melbevo_App_Logos2_192a.png"), device.DeviceImage);
        // The W1 creator offers no configuration data.
        Assert.Empty(_creator.ConfigurationData);
    }
}
