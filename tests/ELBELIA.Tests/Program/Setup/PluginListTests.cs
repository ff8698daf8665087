/*
 * Builds a real plugin host over faked file system parts and registers two fake plugins, an
 * observation wedge and a plot collector. It then checks the categories the plugin management view
 * model loads from that host. FakePlugin uses one name as display name, manifest name and token,
 * and reports each plugin as loaded. The dispatcher runs invoked actions inline, so Preload's
 * updates are in place before the assertions.
 */
using DorneBex.Licensing.Subscription;
using DorneBex.Mvvm;
using ELBELIA.Alta;
using MelbevoLicenseManager = ELBELIA.Alta.Licensing.MelbevoLicenseManager;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Devices;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Listeners;
using FakeItEasy;
using JS.Common.IO;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace ELBELIA.Tests.Program.Setup;

/// <summary>The plugin list of the home screen, as the program's plugin host categorises the registered plugins.</summary>
public class PluginListTests
{
    private static IPlugin<T> FakePlugin<T>(string name) where T : class, IEnableable
    {
        var plugin = A.Fake<IPlugin<T>>();
        A.CallTo(() => plugin.Name).Returns(name);
        A.CallTo(() => plugin.DisplayName).Returns(name);
        A.CallTo(() => plugin.PluginInterfaceType).Returns(typeof(T));
        A.CallTo(() => plugin.PluginInterface).Returns(A.Fake<T>());
        A.CallTo(() => plugin.Manifest).Returns(new PluginManifest { PluginName = name, DisplayName = name, PluginToken = name });
        A.CallTo(() => plugin.LoadState).Returns(PluginLoadState.Loaded);
        return plugin;
    }

    [Fact]
    public async Task The_list_loads_the_registered_plugins_grouped_with_devices_first()
    {
        var accounts = new AccountManager();
        var licenses = new MelbevoLicenseManager(accounts, NullLogger<MelbevoLicenseManager>.Instance);
        var directories = A.Fake<IDirectory>();
        // Every directory check answers true, so each configured plugin path is treated as
        // existing.
        A.CallTo(() => directories.Exists(A<string>._)).Returns(true);
        var configuration = new PluginHostConfiguration(new FileSystem(A.Fake<IFile>(), directories, A.Fake<IPath>()),
            A.Fake<IApplicationServiceProvider>(), A.Fake<IDeviceLoggerProvider>());
        configuration.ConfigurePaths("plugins", "manifests", "configuration");
        var host = new MelbevoPluginHost(configuration, A.Fake<IServiceProvider>(), new ServiceCollection(), licenses, NullLoggerFactory.Instance);
        host.Registry.RegisterPlugin(FakePlugin<IObservationWedge>("Wedge"));
        // Registered after the wedge, yet its category is expected first, so categories are not
        // ordered by registration.
        host.Registry.RegisterPlugin(FakePlugin<IPlotCollector>("HM800"));

        var dispatcher = A.Fake<IAsyncDispatcher>();
        A.CallTo(() => dispatcher.Invoke(A<Action>._)).Invokes((Action action) => action());
        using var list = new ManagePluginsViewModel(host, dispatcher, A.Fake<IDeviceConnectionListenerControl>(), A.Fake<ISettings>(),
            A.Fake<IApplicationSettingsProvider>(), licenses, accounts, A.Fake<IViewNavigation>(), NullLoggerFactory.Instance);

        await list.Preload();

        // Two categories are expected, one per registered plugin type, each holding its single
        // plugin.
        Assert.Equal(2, list.PluginCategories.Count);
        Assert.Equal("HM800", Assert.Single(list.PluginCategories[0].Plugins).DisplayName);
        // After loading, the first category is also expected to be the selected one.
        Assert.Same(list.PluginCategories[0], list.SelectedCategory);
        Assert.Equal("Wedge", Assert.Single(list.PluginCategories[1].Plugins).DisplayName);
    }
}
