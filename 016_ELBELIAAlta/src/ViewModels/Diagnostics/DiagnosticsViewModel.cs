/*
 * Runs a diagnostics screen that can turn on diagnostics for the active plot collector and every
 * enabled device, then builds and loads one view model per diagnostics provider. Initialize
 * filters the enabled diagnostics provider services and loads their view models in parallel. It
 * logs and drops any view model that fails to load, then picks a default selection. While
 * diagnostics are on, WhenDeviceEnables is attached to the collector and device Enabled events, so
 * a device enabled while the screen shows gets its diagnostics turned on. On leaving,
 * IsTogglingDiagnostics blocks closing mid-toggle; otherwise diagnostics are disabled and the
 * plugin view models are disposed.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Reactive.Disposables;

using AsyncAwaitBestPractices;

using CommunityToolkit.Mvvm.ComponentModel;

using ELBELIA.Alta.Plugins;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;

using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;

using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.ViewModels.Diagnostics;

[Injectable(InjectAs.Transient)]
public partial class DiagnosticsViewModel(
    IPluginAccessor pluginAccessor,
    IViewFactory viewFactory,
    ILoggerFactory loggerFactory
        ) : ScreenViewModel<DiagnosticsMessage>(loggerFactory), IScreenChangeMessageDefaultProvider
{
    /// <summary>
    /// Each constructor dependency is checked here, so a null argument throws ArgumentNullException
    /// at construction.
    /// </summary>
    private readonly ILoggerFactory _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));
    private readonly IPluginAccessor _pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));
    private readonly IViewFactory _viewFactory = viewFactory ?? throw new ArgumentNullException(nameof(viewFactory));

    #region Observable Properties/Commands

    /// <summary>
    /// Starts true so HasDiagnosticPluginsEnabled reports true until the first Initialize
    /// completes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasDiagnosticPluginsEnabled))]
    private bool _initializing = true;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasDiagnosticPluginsEnabled))]
    [NotifyPropertyChangedFor(nameof(HasMultipleDiagnosticPlugins))]
    private IReadOnlyList<DiagnosticPluginViewModel>? _enabledPlugins;
    /// <summary>
    /// A null list counts as empty, because a null count compared with 0 is false.
    /// </summary>
    public bool HasDiagnosticPluginsEnabled => Initializing || EnabledPlugins?.Count > 0;
    /// <summary>
    /// For example, one loaded plugin gives false and two give true.
    /// </summary>
    public bool HasMultipleDiagnosticPlugins => EnabledPlugins?.Count > 1;

    [ObservableProperty]
    private bool _isAdvancedEnabled;
    /// <summary>
    /// Copies the screen-level flag onto the selected plugin; the same copy runs when the selection
    /// changes.
    /// </summary>
    partial void OnIsAdvancedEnabledChanged(bool value) => SetSelectedPluginIsAdvancedEnabled();

    [ObservableProperty]
    private bool _isTogglingDiagnostics;

    [ObservableProperty]
    private DiagnosticPluginViewModel? _selectedPlugin;
    partial void OnSelectedPluginChanged(DiagnosticPluginViewModel? value) => SetSelectedPluginIsAdvancedEnabled();

    [RelayCommand]
    private Task Close() => Message.TryHide();

    #endregion

    /// <summary>
    /// The default message for this screen is built with false as its only argument.
    /// </summary>
    public IScreenChangeMessage CreateScreenMessage() => new DiagnosticsMessage(false);

    public async Task Initialize()
    {
        Initializing = true;

        // The disposable clears Initializing when the method exits, including on an exception.
        using var _ = Disposable.Create(() => Initializing = false);

        // A ConcurrentBag is used because the parallel loop adds from several threads; it keeps no
        // order.
        var providers = new ConcurrentBag<IPluginService<IDiagnosticsProvider>>();
        Parallel.ForEach(
            _pluginAccessor.Plugins.DiagnosticsProviderServices.EnabledServices,
            (service, a) =>
            {
                // A service is kept if it has any diagnostics, or is not a custom provider, or is
                // a custom provider with at least one custom category view. A service with a null
                // interface is kept, since null is not a custom provider.
                bool hasViews = (service.ServiceInterface as ICustomDiagnosticsProvider)?.GetCustomCategoryViews().Any() == true;
                if ((service.ServiceInterface?.Diagnostics?.Count > 0 ||
                    service.ServiceInterface is not ICustomDiagnosticsProvider) ||
                    hasViews) providers.Add(service);
            });

        var viewModels = new ConcurrentBag<DiagnosticPluginViewModel>();
        await Parallel.ForEachAsync(
            providers,
            async (service, a) =>
            {
                // Errors are caught per provider, so one failing Load does not stop the others.
                try
                {
                    var viewModel = new DiagnosticPluginViewModel(service, _viewFactory, _loggerFactory.CreateLogger<DiagnosticPluginViewModel>());
                    await viewModel.Load();
                    viewModels.Add(viewModel);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "Failed to load {Provider}", service.Plugin.DisplayName);
                }

            });

        // Order follows the bag, not the order of the services.
        EnabledPlugins = viewModels.ToList();

        // make sure we've selected a plugin if possible
        if (SelectedPlugin is null || !EnabledPlugins.Contains(SelectedPlugin))
        {
            // Prefers a plot collector plugin, then the first plugin, and gives null when none
            // loaded.
            SelectedPlugin = EnabledPlugins.Where(vm => vm.PluginService.Plugin.PluginInterfaceType == typeof(IPlotCollector))
                .FirstOrDefault() ?? EnabledPlugins.FirstOrDefault();
        }
    }

    public override async Task OnAppeared(DiagnosticsMessage message)
    {
        await base.OnAppeared(message);

        if (Message.EnableDiagnostics)
        {
            // Turn on diagnostics for the plot collector and devices
            await EnableDiagnostics();
        }

        // Runs on every appearance, so the plugin list is rebuilt each time the screen is shown.
        await Initialize();
    }

    public override async Task OnDisappearing(DiagnosticsMessage message, CancelEventArgs cancelArgs)
    {
        // Cancels closing while diagnostics are being enabled or disabled.
        if (IsTogglingDiagnostics)
        {
            cancelArgs.Cancel = true;
            return;
        }

        // Teardown runs only when some provider reports diagnostics on; otherwise the loaded
        // plugins are kept.
        bool anyEnabled = _pluginAccessor.Plugins.DiagnosticsProviderServices.EnabledServiceInterfaces
                .Any(diagnosticService => diagnosticService.IsDiagnosticsEnabled);

        if (anyEnabled)
        {
            IsTogglingDiagnostics = true;

            // The disposable clears the flag even if disabling throws.
            using var _ = Disposable.Create(() => IsTogglingDiagnostics = false);

            await DisableDiagnosticsAsync();
            EnabledPlugins.ForEach(plugin => plugin.Dispose());
            // The empty list makes HasDiagnosticPluginsEnabled false unless a load is in progress.
            EnabledPlugins = [];
        }

        await base.OnDisappearing(message, cancelArgs);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        // The handler is detached from every enabled device. Devices still in diagnostics are
        // disabled fire-and-forget on the thread pool, and only when a Message exists.
        EnabledPlugins?.ForEach(plugin => plugin.Dispose());

        if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is not null)
            _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface.Enabled -= WhenDeviceEnables;

        if (_pluginAccessor.AllEnabledDeviceInterfaces is not null)
        {
            _pluginAccessor.AllEnabledDeviceInterfaces
                .Do(device => device.Enabled -= WhenDeviceEnables)
                .Where(device => device.IsDiagnosticsEnabled && Message is not null)
                .ForEach(device => Task.Run(device.DisableDiagnostics).SafeFireAndForget());
        }

        EnabledPlugins = null;
    }

    /// <summary>
    /// The collector is disabled first and the devices one at a time. The handler is detached only
    /// from devices that had diagnostics on.
    /// </summary>
    private async Task DisableDiagnosticsAsync()
    {
        Logger.LogDebug("Disabling diagnostics");

        if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is not null)
        {
            await _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface.DisableDiagnosticsAsync();
            _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface.Enabled -= WhenDeviceEnables;
        }

        if (_pluginAccessor.AllEnabledDeviceInterfaces is not null)
        {
            foreach (var device in _pluginAccessor.AllEnabledDeviceInterfaces)
            {
                if (device.IsDiagnosticsEnabled)
                {
                    await device.DisableDiagnosticsAsync();
                    device.Enabled -= WhenDeviceEnables;
                }
            }
        }
    }

    private async Task EnableDiagnostics()
    {
        // Set before any await so OnDisappearing sees the toggle in progress.
        IsTogglingDiagnostics = true;
        using var _ = Disposable.Create(() => IsTogglingDiagnostics = false);

        var collector = _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface;
        if (collector is not null)
        {
            // The handler is attached before diagnostics are enabled.
            collector.Enabled += WhenDeviceEnables;
            await collector.EnableDiagnosticsAsync();
        }

        if (_pluginAccessor.AllEnabledDeviceInterfaces is not null)
        {
            foreach (var device in _pluginAccessor.AllEnabledDeviceInterfaces)
            {
                device.Enabled += WhenDeviceEnables;
                // Devices are awaited one after another, not in parallel.
                await device.EnableDiagnosticsAsync();
            }
        }
    }

    private void SetSelectedPluginIsAdvancedEnabled()
    {
        // Does nothing when no plugin is selected.
        if (SelectedPlugin is not null) SelectedPlugin.IsAdvancedEnabled = IsAdvancedEnabled;
    }

    private async void WhenDeviceEnables(object? sender, EnabledEventArgs e)
    {
        // This event is for when the Plot-Collector or a device is enabled/disabled
        // Only evaluate this if diagnostics were enabled
        if (Message is { IsShowing: true } && e.Enableable is IDevice device &&
            !device.IsDiagnosticsEnabled)
        {
            await e.HandleAsync(async () =>
            {
                await device.EnableDiagnosticsAsync();
            });
        }
    }
}
