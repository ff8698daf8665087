/*
 * Checks the start-up wiring. The plugin composition must hand out the host's own facades from the
 * container, and the shipped appsettings.json must bind the settings sections the program reads.
 */
using ELBELIA.Alta;
using ELBELIA.Alta.Builtins;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace ELBELIA.Tests.Program.Start;

public class StartCompositionTests
{
    [Fact]
    public void PluginCompositionServesTheMapDataConsumerAndDiagnosticsFacadesOfTheHost()
    {
        var services = new ServiceCollection();
        HmPluginsCompositionRoot.Compose(services);
        var logger = new JS.Common.DebugLogger();
        using var host = new PluginHost(new PluginRegistry(logger), logger);
        // The container does not dispose an instance it was handed, so the host is disposed by its
        // own using, after the provider.
        services.AddSingleton<IPluginHost>(host);
        using var provider = services.BuildServiceProvider();

        Assert.Same(host.MapDataConsumerServices, provider.GetRequiredService<IPluginRegistryServiceFacade<IMapDataConsumer>>());
        Assert.Same(host.DiagnosticsProviderServices, provider.GetRequiredService<IPluginRegistryServiceFacade<IDiagnosticsProvider>>());
    }

    [Fact]
    public void ShippedAppSettingsBindTheSectionsTheProgramReads()
    {
        // The program's folder is the host's content root; the build copies the settings beside it.
        var configuration = new ConfigurationBuilder().SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json", false, false).Build();

        // A missing section binds to null, and the member reads below then fail the test.
        var backend = configuration.GetSection(nameof(BackendSettings)).Get<BackendSettings>();
        var licensing = configuration.GetSection(nameof(LicensingSettings)).Get<LicensingSettings>();
        var sync = configuration.GetSection(BackgroundSyncSettings.SectionName).Get<BackgroundSyncSettings>();

        Assert.True(new Uri(backend.Uri).IsLoopback);
        Assert.True(new Uri(licensing.LicensingApiUrl).IsLoopback);
        Assert.Equal("Melbevo", licensing.PrimaryProduct);
        Assert.True(sync.DelayBetweenCycles > TimeSpan.Zero);
    }
}
