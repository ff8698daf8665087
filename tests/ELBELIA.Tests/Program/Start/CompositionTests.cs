#if MELBEVO_PHASE2
// Phase 2 (lead): drop the #if once Program.cs and Program.2.cs are in the build. The data folder
// of MelbevoPaths.Current comes from LocalApplicationData (XDG_DATA_HOME here), read when the class
// is first used; this test points it at a temporary folder and so must run before any other test
// touches MelbevoPaths, or MelbevoPaths needs a way to be pointed at the folder.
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
