#if MELBEVO_PHASE2
// Still guarded: Program.cs and Program.2.cs are on the to-do list (StartingLocationSetupViewModel
// waits for PlotSelectorMessage as a screen message, Program.2.cs for ShareService). Even then it
// cannot run here: AltaCompositionRoot.Compose names types the JIT must load to compile it
// (MainWindow; TemplateManager and TraitIconProvider through ITraitVisualRegistry's Color;
// TenKeyViewModel, QuadScreenViewModel, QuadScreenButton), and WPF does not load on Linux.
// For the data folder: MelbevoPaths.Current is fixed on first use, so the test must replace the
// MelbevoPaths and IMelbevoPathsProvider registrations after ConfigureServices (as the storage
// tests do) and point Locations.Root at the temporary folder, not set XDG_DATA_HOME.
using ELBELIA.Alta.ViewModels;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using FakeItEasy;
using Xunit;

namespace ELBELIA.Tests.Program.Start;

/// <summary>The services Program.ConfigureServices composes build the start screens and the hosted services.</summary>
public sealed class CompositionTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "elbelia-start-" + Guid.NewGuid().ToString("N"));
    private readonly ServiceProvider _provider;

    public CompositionTests()
    {
        Directory.CreateDirectory(_folder);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _folder);
        var configuration = new ConfigurationBuilder().Build();
        var context = new HostBuilderContext(new Dictionary<object, object>()) { Configuration = configuration, HostingEnvironment = A.Fake<IHostEnvironment>() };
        var services = new ServiceCollection();
        services.AddLogging();
        services.AddSingleton<IConfiguration>(configuration);
        ELBELIA.Alta.Program.ConfigureServices(context, services);
        _provider = services.BuildServiceProvider();
    }

    public void Dispose()
    {
        _provider.Dispose();
        try { Directory.Delete(_folder, true); } catch (IOException) { }
    }

    [Fact]
    public void The_composed_services_build_every_hosted_service_and_the_start_screens()
    {
        Assert.Equal(9, _provider.GetServices<IHostedService>().Count());
        Assert.NotNull(_provider.GetRequiredService<MainWindowViewModel>());
        Assert.NotNull(_provider.GetRequiredService<HomeScreenViewModel>());
        Assert.NotNull(_provider.GetRequiredService<MainMenuViewModel>());
    }

    [Fact]
    public async Task The_hosted_services_that_touch_no_wpf_type_start_and_stop()
    {
        var names = new[] { "SettingsService", "DataService", "DeviceListenerService", "KeyListenerService", "DataManagerService", "HarvestService" };
        var hosted = _provider.GetServices<IHostedService>().Where(s => names.Contains(s.GetType().Name)).ToList();
        Assert.Equal(names.Length, hosted.Count);

        foreach (var service in hosted) await service.StartAsync(CancellationToken.None);
        foreach (var service in hosted) await service.StopAsync(CancellationToken.None);
    }
}
#endif
