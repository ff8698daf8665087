/*
 * Drives the plugin loader against manifests written to a temporary tree. Each test writes
 * manifest JSON under Plugins/.plugins and an empty assembly file in the plugin's install folder,
 * then builds a host over those paths, loads, and inspects the registry. The two creator classes
 * below are named by type in the manifests. They keep static records, creation order and creation
 * count, so tests can see whether and when the loader instantiated a plugin. Covered are service
 * registration, dependency order, licence refusal, a caller-supplied licence manager, and
 * manifests rejected for version, missing assembly, disablement or platform.
 */
using ELBELIA.Alta;
using ELBELIA.Alta.Plugins.Licensing;
using ELBELIA.Devices;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;
using JS.Common.IO;
using JS.Common.Logging;
using Xunit;

namespace ELBELIA.Tests.Plugins;

/// <summary>Creator of a grain gage plugin found through a manifest; it records the order of creation.</summary>
public class CollectorCreator : IPluginCreator
{
    /// <summary>
    /// Static, so it outlives each creator instance the loader makes and is shared by all tests in
    /// the process. Every add and clear locks on the list itself.
    /// </summary>
    public static readonly List<string> Created = new();
    /// <summary>
    /// One shared service instance, so a test can check by reference that the host exposes exactly
    /// what RegisterServices handed over.
    /// </summary>
    public static readonly ICollectionAware Service = Fake<ICollectionAware>.Create();

    public IReadOnlyDictionary<string, object> ConfigurationData => null;

    public IEnableable CreatePlugin(PluginConfiguration configuration)
    {
        lock (Created) Created.Add(configuration.PluginManifest.PluginName);
        return Fake<IPlotCollector>.Create();
    }

    public void DestroyPlugin()
    {
    }

    public void RegisterServices(IPluginServiceRegistrar serviceRegistrar) => serviceRegistrar.RegisterService(Service);
}

/// <summary>Creator of a service plugin, which needs a licence.</summary>
public class ServiceCreator : IPluginCreator
{
    /// <summary>
    /// Static and shared across tests, so a test compares against a value read before loading
    /// rather than against zero.
    /// </summary>
    public static int CreateCount;

    public IReadOnlyDictionary<string, object> ConfigurationData => null;

    public IEnableable CreatePlugin(PluginConfiguration configuration)
    {
        // Interlocked keeps the count exact if creators run concurrently.
        Interlocked.Increment(ref CreateCount);
        return new AlwaysOnServicePlugin();
    }

    public void DestroyPlugin()
    {
    }

    public void RegisterServices(IPluginServiceRegistrar serviceRegistrar)
    {
    }
}

public sealed class PluginLoadingTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("plugins").FullName;
    private readonly ILogger _logger = new JS.Common.DebugLogger();

    private string Plugins => Path.Combine(_root, "Plugins");
    private string Manifests => Path.Combine(Plugins, ".plugins");

    /// <summary>
    /// Only the manifest folder is made up front; each install folder is created in AddManifest.
    /// </summary>
    public PluginLoadingTests() => Directory.CreateDirectory(Manifests);

    public void Dispose() => Directory.Delete(_root, true);

    /// <summary>
    /// The defaults describe a loadable plugin for the note-taking platform value, and change runs
    /// before saving so a test can alter one field. The token is the name padded with X, cut to
    /// four letters and uppercased: "Zulu" gives ZULU, "Off" gives OFFX. The token also names the
    /// JSON file, so two names sharing their first four letters would overwrite each other.
    /// </summary>
    private PluginManifest AddManifest(string name, PluginType type, Type creator, Action<PluginManifest> change = null)
    {
        var manifest = new PluginManifest
        {
            PluginId = Guid.NewGuid(),
            PluginName = name,
            PluginToken = (name + "XXXX").Substring(0, 4).ToUpperInvariant(),
            PluginType = type,
            PluginFileType = PluginFileType.Dll,
            PluginAssemblyName = "ELBELIA.Tests.dll",
            FullyQualifiedCreatorName = creator.FullName,
            RelativeInstallPath = name,
            MinumumMelbevoVersion = new Version(3, 0),
            PluginVersion = new Version(1, 0, 0, 0),
            MelbevoPlatform = MelbevoPlatform.MelbevoNoteTaking,
        };
        change?.Invoke(manifest);
        Directory.CreateDirectory(Path.Combine(Plugins, name));
        // The plugin's assembly file; the loader takes the loaded assembly of that name.
        File.WriteAllText(Path.Combine(Plugins, name, "ELBELIA.Tests.dll"), string.Empty);
        manifest.Save(Path.Combine(Manifests, manifest.PluginToken + ".json"));
        return manifest;
    }

    private PluginHost CreateHost()
    {
        // The application service provider has no answer, so every service lookup returns null.
        var configuration = new PluginHostConfiguration(new FileSystem(new FileEx(), new DirectoryEx(), new PathEx()),
            Fake<IApplicationServiceProvider>.Create(), new DefaultLoggerProvider());
        configuration.ConfigurePaths(Plugins, Manifests, Directory.CreateDirectory(Path.Combine(_root, "Config")).FullName);
        // 3.5 lies above the 3.0 minimum AddManifest writes and below the 9.0 used to provoke a
        // version refusal.
        configuration.ConfigureHostVersion(new Version(3, 5));
        return new PluginHost(configuration, _logger);
    }

    /// <summary>
    /// Single throws if the name is missing or registered twice, which doubles as an assertion.
    /// </summary>
    private IPlugin Registered(PluginHost host, string name) => host.Registry.RegisteredPlugins.Single(p => p.Name == name);

    [Fact]
    public void A_manifest_in_the_manifest_folder_is_found_loaded_and_registered_with_its_services()
    {
        AddManifest("Gauge", PluginType.GrainGage, typeof(CollectorCreator));

        using var host = CreateHost();
        // The manifests target the note-taking platform and this loads for the standard one. The
        // test relies on that being accepted, unlike the Pro case below, where the platforms are
        // reversed and the plugin is skipped.
        host.Loader.LoadPlugins(MelbevoPlatform.MelbevoStandard);

        var plugin = Registered(host, "Gauge");
        Assert.Equal(PluginLoadState.Loaded, plugin.LoadState);
        Assert.IsAssignableFrom<IPlotCollector>(plugin.PluginInterface);
        // Reference equality with the static Service shows RegisterServices output reached the
        // plugin facade.
        Assert.Contains(CollectorCreator.Service, host.Accessor.Plugins.CollectionAwareServices.AllServiceInterfaces);
    }

    [Fact]
    public void A_plugin_is_created_after_the_plugin_it_depends_on()
    {
        var zulu = AddManifest("Zulu", PluginType.GrainGage, typeof(CollectorCreator));
        var yank = AddManifest("Yank", PluginType.GrainGage, typeof(CollectorCreator));
        // Basis has more dependencies than Addon, so it sorts after Addon; only the rounds put it first.
        var basis = AddManifest("Basis", PluginType.GrainGage, typeof(CollectorCreator),
            m => m.Dependencies = new[] { Dependency(zulu), Dependency(yank) });
        AddManifest("Addon", PluginType.GrainGage, typeof(CollectorCreator), m => m.Dependencies = new[] { Dependency(basis) });

        using var host = CreateHost();
        // The list is static, so names left by earlier tests are cleared, under the same lock the
        // creator uses.
        lock (CollectorCreator.Created) CollectorCreator.Created.Clear();
        host.Loader.LoadPlugins(MelbevoPlatform.MelbevoStandard);

        // Only Basis and Addon are compared, because their relative order is the rule under test;
        // Zulu and Yank fall wherever the loader puts them.
        Assert.Equal(new[] { "Basis", "Addon" }, CollectorCreator.Created.Where(n => n is "Basis" or "Addon"));
        // All four must load, so an unresolved dependency shows up as a count below 4.
        Assert.Equal(4, host.Registry.RegisteredPlugins.Count(p => p.LoadState == PluginLoadState.Loaded));
    }

    /// <summary>
    /// A dependency names an already-written manifest by id and name, so the target must be added
    /// first.
    /// </summary>
    private static ComponentDependency Dependency(PluginManifest manifest) => new() { ComponentId = manifest.PluginId, ComponentName = manifest.PluginName };

    [Fact]
    public void A_plugin_without_a_licence_is_not_created_and_waits_for_activation()
    {
        AddManifest("Notes", PluginType.Service, typeof(ServiceCreator));
        // Read before loading. The test expects the licence refusal to come before the creator is
        // asked for an instance, leaving the count unchanged.
        var before = ServiceCreator.CreateCount;

        using var host = CreateHost();
        host.Loader.LoadPlugins(MelbevoPlatform.MelbevoStandard);

        var plugin = Registered(host, "Notes");
        Assert.Equal(PluginLoadState.ActivationRequired, plugin.LoadState);
        Assert.IsType<PluginNotLicensedException>(plugin.LoadError);
        Assert.Null(plugin.PluginInterface);
        Assert.Equal(before, ServiceCreator.CreateCount);
    }

    [Fact]
    public async Task The_programs_licence_manager_decides_and_a_refusal_keeps_the_plugin_unloaded()
    {
        AddManifest("Wedge", PluginType.ObservationWedge, typeof(ServiceCreator));
        // Answers the platform and fails every CheckLicenseValidity with a faulted task that
        // carries the manifest's name. Other members return defaults.
        var licenseManager = Fake<IPluginLicenseManager>.Create((m, a) =>
            m.Name switch
            {
                "get_CurrentPlatform" => MelbevoPlatform.MelbevoStandard,
                "CheckLicenseValidity" => Task.FromException(new PluginNotLicensedException(PluginLicenseState.Inactive, ((PluginManifest)a[0]).PluginName)),
                _ => null,
            });

        using var host = CreateHost();
        // This overload takes the caller's licence manager instead of a platform and is awaited.
        await host.Loader.LoadPlugins(licenseManager);

        Assert.Equal(PluginLoadState.ActivationRequired, Registered(host, "Wedge").LoadState);
        // Shows the loader consulted the manager and did not reach the same state on its own.
        Assert.Contains("CheckLicenseValidity", Fake<IPluginLicenseManager>.Of(licenseManager).Calls);
    }

    [Fact]
    public void Manifests_the_host_cannot_serve_are_refused_or_skipped()
    {
        // Four ways a manifest fails: a minimum version above the host's 3.5, an assembly name
        // with no file, the disabled flag, and a platform other than the one loaded. The first two
        // are expected to be registered with their load error, and the last two not registered at
        // all.
        AddManifest("Newer", PluginType.GrainGage, typeof(CollectorCreator), m => m.MinumumMelbevoVersion = new Version(9, 0));
        AddManifest("Lost", PluginType.GrainGage, typeof(CollectorCreator), m => m.PluginAssemblyName = "Missing.dll");
        AddManifest("Off", PluginType.GrainGage, typeof(CollectorCreator), m => m.Disabled = true);
        AddManifest("Pro", PluginType.GrainGage, typeof(CollectorCreator), m => m.MelbevoPlatform = MelbevoPlatform.MelbevoStandard);

        using var host = CreateHost();
        host.Loader.LoadPlugins(MelbevoPlatform.MelbevoNoteTaking);

        Assert.IsType<PluginMelbevoVersionException>(Registered(host, "Newer").LoadError);
        Assert.IsType<InvalidPluginManifestException>(Registered(host, "Lost").LoadError);
        Assert.Equal(PluginLoadState.Failure, Registered(host, "Lost").LoadState);
        Assert.DoesNotContain(host.Registry.RegisteredPlugins, p => p.Name is "Off" or "Pro");
    }
}
