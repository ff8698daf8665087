/*
 * Checks that the HM800 plugin's creators build working gauges from a temporary plugin folder
 * holding the shipped Scripts and Settings folders. Each test gets a fresh PluginFolder and
 * SingleHCGGDeviceCreator, and Dispose tears them down in reverse: the gauge is disabled, then the
 * plugin destroyed, then the folder deleted. CreateAndEnable runs the gauge on its emulator.
 * HarvestSetup takes the harvest service the creator registers, so tests drive harvests the way
 * the host would. The last test uses its own H2 creator and folder and listens on the static
 * NotificationHub for the warning about a replaced script.
 */
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800;
using ELBELIA.Plugins.Services;
using ELBELIA.Tests.Plugins;
using Mvvm.Overlay.Notification;
using Xunit;
using AltaResource = ELBELIA.Alta.Properties.Resource;

namespace ELBELIA.Tests.DevicePlugins;

/// <summary>
/// The HM800 plugin (part 010) creating its gauges from an installed plugin folder holding the
/// scripts and emulator settings the part ships.
/// </summary>
public sealed class HM800PluginTests : IDisposable
{
    /// <summary>
    /// Copies the part's Scripts and Settings folders into a plugin named SingleHcgg, whose install
    /// path the creator reads through _folder.Configuration.
    /// </summary>
    private readonly PluginFolder _folder = new("SingleHcgg",
        ("010_ELBELIADevicesHM800/Scripts", "Scripts"), ("010_ELBELIADevicesHM800/Settings", "Settings"));

    private readonly SingleHCGGDeviceCreator _creator = new();

    /// <summary>
    /// Disables the gauge, waiting at most 5 s, before destroying the plugin, so the folder is
    /// deleted last; the null-conditional covers tests whose gauge was never created or is not an
    /// IDevice.
    /// </summary>
    public void Dispose()
    {
        (_creator.GrainGage as IDevice)?.Disable(false).Wait(5000);
        _creator.DestroyPlugin();
        _folder.Dispose();
    }

    /// <summary>
    /// Sets EnableEmulator after creation and before Enable, so the gauge talks to the emulator;
    /// enabling must finish within 20 s or the test fails.
    /// </summary>
    private SingleHiCap CreateAndEnable()
    {
        var device = (SingleHiCap)_creator.CreatePlugin(_folder.Configuration);
        device.EnableEmulator = true;
        Assert.True(device.Enable().Wait(20000));
        return device;
    }

    /// <summary>
    /// The fake registrar answers every registration with null and keeps the last single-argument
    /// registration whose argument is an IHarvestSetup; the result is null if the creator registers
    /// none.
    /// </summary>
    private IHarvestSetup HarvestSetup()
    {
        IHarvestSetup harvestSetup = null;
        _creator.RegisterServices(Fake<IPluginServiceRegistrar>.Create((m, a) =>
        {
            if (a.Length == 1 && a[0] is IHarvestSetup setup) harvestSetup = setup;
            return null;
        }));
        return harvestSetup;
    }

    [Fact]
    public void Creator_copies_the_shipped_emulator_and_the_gauge_enables_on_it()
    {
        var device = CreateAndEnable();

        // The creator is expected to copy Emulator.xml from the plugin's Settings into the
        // configuration root's Settings.
        Assert.True(File.Exists(Path.Combine(_folder.Configuration.ConfigurationRoot, "Settings", "Emulator.xml")));
        Assert.True(device.IsEnabled);
        Assert.Equal(new Version(6, 24), device.AnalogModule.BuildVersion);
    }

    [Fact]
    public void Harvest_set_up_through_the_plugin_collects_the_plot_weight()
    {
        var device = CreateAndEnable();
        // Plot mode with only the Weight source enabled; the handler is attached before collection
        // starts, so a PlotCompleted raised early is not missed.
        var payload = new HarvestSetupPayload(device, null, null, false) { CollectionMode = CollectionMode.Plot };
        payload.EnableDataSource("Weight");
        var plotted = new ManualResetEventSlim();
        device.PlotCompleted += (s, e) => plotted.Set();

        HarvestSetup().ConfigureHarvest(Fake<IMapSettingStore>.Create(), payload, _ => { });
        device.StartCollection();
        // One cycle after StartCollection is expected to complete a plot within 15 s, whose weight
        // reads back as 5.5 from the emulator.
        device.Cycle();

        Assert.True(plotted.Wait(15000));
        Assert.Equal("5.5", device.GetPlotValue(device.WeightDataSource, 1, 1, 0, 0).ToString());
    }

    [Fact]
    public void Moisture_harvest_needs_a_stored_curve_the_gauge_knows()
    {
        // The gauge is only created, not enabled; both checks run against the stored curve setting
        // alone.
        var device = (SingleHiCap)_creator.CreatePlugin(_folder.Configuration);
        var payload = new HarvestSetupPayload(device, null, null, false) { CollectionMode = CollectionMode.Plot };
        payload.EnableDataSource("Moisture");
        var harvestSetup = HarvestSetup();

        // With a store that answers every call with null, CanResume refuses and reports the
        // missing-curve resource text.
        Assert.False(harvestSetup.CanResume(Fake<IMapSettingStore>.Create(), payload, out var message));
        Assert.Equal(AltaResource.NoMoistureCurveAvailableError, message);

        // Any GetSetting call now names a curve the gauge lacks, so ConfigureHarvest must throw
        // FileNotFoundException whose message names it.
        var storedCurve = Fake<IMapSettingStore>.Create((m, a) => m.Name == "GetSetting" ? "No such curve" : null);
        var error = Assert.Throws<FileNotFoundException>(() => harvestSetup.ConfigureHarvest(storedCurve, payload, _ => { }));
        Assert.Contains("No such curve", error.Message);
    }

    [Fact]
    public void A_script_missing_required_content_is_replaced_by_the_default_and_the_user_is_warned()
    {
        // The H2 (legacy) cycle scripts must hold EvacuationTime; a user's Plot.py without it is
        // archived, the shipped one put back and the user told which script and where.
        using var folder = new PluginFolder("SingleH2", ("010_ELBELIADevicesHM800/Scripts", "Scripts"), ("010_ELBELIADevicesHM800/Settings", "Settings"));
        // Puts a Plot.py holding only an import into the configuration's Scripts before the plugin
        // is created, so creation finds it.
        var scripts = Directory.CreateDirectory(Path.Combine(folder.Configuration.ConfigurationRoot, "Scripts")).FullName;
        File.WriteAllText(Path.Combine(scripts, "Plot.py"), "import time\n");
        var warnings = new List<UserNotification>();
        // Records each notification under a lock, as the hub may raise it on another thread, and
        // dismisses it.
        EventHandler<NotificationEventArgs<UserNotification>> dismiss = (s, e) =>
        {
            lock (warnings) warnings.Add(e.Notification);
            e.Notification.Dismiss();
        };
        var creator = new SingleH2DeviceCreator();
        // The hub is static: the handler is removed in finally so later tests' notifications are
        // not caught, and the plugin is destroyed even if creation throws.
        NotificationHub.UserNotificationRequest += dismiss;
        try
        {
            creator.CreatePlugin(folder.Configuration);
        }
        finally
        {
            NotificationHub.UserNotificationRequest -= dismiss;
            creator.DestroyPlugin();
        }

        // Exactly one warning must mention Plot.py and the scripts folder, and the user's Plot.py
        // must now match the plugin's shipped copy.
        var warning = Assert.Single(warnings, w => w.Message.Contains("Plot.py"));
        Assert.Contains(scripts, warning.Message);
        Assert.Equal(File.ReadAllText(Path.Combine(folder.Configuration.PluginRoot, "Scripts", "Plot.py")), File.ReadAllText(Path.Combine(scripts, "Plot.py")));
    }
}
