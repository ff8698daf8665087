/*
 * Checks that CollectionAwareServiceManager.Sync hands the identifier configuration to a
 * collection-aware service registered by a loaded, enabled plugin. The test builds a real host and
 * registry and loads a plugin whose registrar callback registers the service. It answers only the
 * storage, identifier and navigator properties the manager reads. The service's Identifiers setter
 * is intercepted to capture what Sync pushes.
 */
using ELBELIA.Alta;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage;
using ELBELIA.Devices;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Managers;
using JS.Common.IO;
using Xunit;

namespace ELBELIA.Tests.Plugins;

public class CollectionAwareServiceManagerTests
{
    [Fact]
    public async Task Sync_pushes_the_selected_identifiers_to_the_enabled_collection_aware_services()
    {
        var logger = new JS.Common.DebugLogger();
        using var host = new PluginHost(new PluginRegistry(logger), logger);
        var service = Fake<ICollectionAware>.Create();
        var configuration = new PluginConfiguration(new PluginManifest { PluginName = "Gauge" },
            new FileSystem(new FileEx(), new DirectoryEx(), new PathEx()), new Version(3, 5), Fake<IApplicationServiceProvider>.Create());
        // The collector answers true only to IsEnabled. Other members get the Fake default, so the
        // plugin counts as enabled and nothing else is set up.
        var plugin = new Plugin<IPlotCollector>(configuration, Fake<IPlotCollector>.Create((m, _) => m.Name == "get_IsEnabled" ? true : null),
            registrar => registrar.RegisterService(service), logger);
        await plugin.Load();
        host.Registry.RegisterPlugin(plugin);

        // Only Id1 is answered and Id2 returns null; the test expects that null to reach the
        // service as an empty name.
        var identifiers = Fake<IIdentifierContext>.Create((m, _) => m.Name == "get_Id1" ? new Identifier("Entry", DataType.String) : null);
        var storage = Fake<IStorageManager>.Create((m, _) => m.Name == "get_IsStorageLoaded" ? true : null);
        var navigator = Fake<INavigator>.Create((m, _) => m.Name == "get_CurrentCollectorPiece" ? Fake<ICollectorPiece>.Create() : null);
        var navigatorManager = Fake<INavigatorManager>.Create((m, _) => m.Name == "get_Navigator" ? navigator : null);
        IdentifierConfiguration pushed = null;
        // Answer is replaced on the instance already handed to the registrar, because the plugin
        // holds that exact object. The captured argument is whatever Sync passed to the setter.
        Fake<ICollectionAware>.Of(service).Answer = (m, a) =>
        {
            if (m.Name == "set_Identifiers") pushed = (IdentifierConfiguration)a[0];
            return null;
        };

        using var manager = new CollectionAwareServiceManager(storage, identifiers, navigatorManager, host.CollectionAwareServices, logger);
        await manager.Sync();

        Assert.Equal("Entry", pushed?.Id1Name);
        Assert.Equal(string.Empty, pushed.Id2Name);
    }
}
