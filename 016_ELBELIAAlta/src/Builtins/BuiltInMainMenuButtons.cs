/*
 * Supplies the main menu's built-in buttons and keeps their state in step with device and map
 * events. The constructor subscribes to device enable/disable events and to current-map changes,
 * and Dispose removes those subscriptions. OnLoad builds the button list once (enter harvest,
 * resume harvest, maps, setup, diagnostics) and raises ButtonsChanged. It then refreshes the
 * resume button in the background from the active map info, marks the provider loaded and updates
 * the diagnostics button. The diagnostics button is visible only while some diagnostics provider
 * service is enabled, and its command can execute only after OnLoad.
 */
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.ViewModels.Diagnostics;
using ELBELIA.Alta.ViewModels.Maps;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Devices;
using ELBELIA.Plugins.Listeners;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ELBELIA.Alta.ViewModels;
using DorneBex.Wpf;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Builtins;

public sealed partial class BuiltInMainMenuButtons : IMainMenuButtonProvider, IDisposable
{
    /// <summary>
    /// Used both to create the diagnostics button and to find it again in InvalidateButtonStates,
    /// so the two must stay the same for visibility updates to reach the button.
    /// </summary>
    internal const string DiagnosticsButtonName = "diagnostics";

    private readonly IDeviceConnectionListener _listener;
    private readonly ILoggerFactory _loggerFactory;
    private readonly IViewModelLocator _viewModelLocator;
    private readonly IPluginAccessor _pluginAccessor;

    /// <summary>
    /// Created by the first OnLoad and reused by later loads and by every resume-button refresh.
    /// </summary>
    private ResumeHarvestButton? _resumeButton;
    private readonly IMapProjectManager _mapProjectManager;
    /// <summary>
    /// Set at the end of OnLoad; CanViewDiagnostics returns it, so the diagnostics command stays
    /// disabled until the first load completes.
    /// </summary>
    private bool _loaded;

    public BuiltInMainMenuButtons(
        IMapProjectManager mapProjectManager,
        IViewModelLocator viewModelLocator,
        IPluginAccessor pluginAccessor,
        IDeviceConnectionListener listener,
        ILoggerFactory loggerFactory)
    {
        _mapProjectManager = mapProjectManager ?? throw new ArgumentNullException(nameof(mapProjectManager));
        _viewModelLocator = viewModelLocator ?? throw new ArgumentNullException(nameof(viewModelLocator));
        _pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));
        _listener = listener ?? throw new ArgumentNullException(nameof(listener));
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));

        // These handlers are removed in Dispose; while they stay attached, the listener and the
        // storage keep this instance reachable.
        _listener.DeviceEnabled += WhenDeviceEnabled;
        _listener.DeviceDisabled += WhenDeviceDisabled;

        _mapProjectManager.SystemStorage.CurrentMapChanged += WhenCurrentMapChanges;
    }

    public event EventHandler<AsyncEventArgs>? ButtonsChanged;

    public async Task OnLoad(IMainMenuViewModel parent)
    {
        if (_resumeButton is null)
        {
            _resumeButton = _viewModelLocator.GetViewModel<ResumeHarvestButton>(ViewContext.Application);
        }

        // The list is built only on the first load; later loads keep the same button instances and
        // do not raise ButtonsChanged again.
        if (Buttons is null)
        {
            Buttons = new List<MainMenuButton>
            {
                _viewModelLocator.GetViewModel<EnterHarvestButton>(ViewContext.Application),
                _resumeButton,
                new MainMenuButton("maps", ShowMapsScreenCommand, _loggerFactory)
                {
                    DisplayName = Properties.Resource.Maps,
                    Icon = ButtonIcons.ScatterDataPoints,
                    SortOrder = 3,
                },
                new MainMenuButton("setup", ShowSetupCommand, _loggerFactory)
                {
                    DisplayName = Properties.Resource.Setup,
                    Icon = ButtonIcons.Cog1,
                    SortOrder = 5,
                },
                new MainMenuButton(DiagnosticsButtonName, ViewDiagnosticsCommand, _loggerFactory)
                {
                    Icon = ButtonIcons.ClearReportDiagnostics,
                    SortOrder = 10,
                    DisplayName = Properties.Resource.Diagnostics,
                }
            };

            await RaiseButtonsChanged();
        }

        // Runs on a thread-pool task without being awaited, so OnLoad does not wait on storage;
        // SafeFireAndForget keeps its exceptions from going unobserved.
        Task.Run(InitializeResumeButton).SafeFireAndForget();

        // Set before InvalidateButtonStates so that the command's CanExecute re-query there
        // already sees true.
        _loaded = true;
        InvalidateButtonStates();
    }

    public IReadOnlyList<MainMenuButton>? Buttons { get; private set; }

    public void Dispose()
    {
        if (_mapProjectManager is not null)
        {
            _mapProjectManager.SystemStorage.CurrentMapChanged -= WhenCurrentMapChanges;
        }

        _listener.DeviceEnabled -= WhenDeviceEnabled;
        _listener.DeviceDisabled -= WhenDeviceDisabled;
    }

    private bool CanViewDiagnostics()
    {
        return _loaded;
    }

    /// <summary>
    /// Reads the active map info from system storage and passes it to the resume button; it runs
    /// after each load and whenever the current map changes.
    /// </summary>
    private async Task InitializeResumeButton()
    {
        var mapInfo = await _mapProjectManager.SystemStorage.GetActiveMapInfo();

        await _resumeButton!.Initialize(mapInfo);
    }

    private void InvalidateButtonStates()
    {
        // Before the first OnLoad, Buttons is null, so device events arriving early change
        // nothing.
        var diagnosticsButton = Buttons?.FirstOrDefault(button => button.Name == DiagnosticsButtonName);
        if (diagnosticsButton is not null)
        {
            diagnosticsButton.IsVisible = _pluginAccessor.Plugins.DiagnosticsProviderServices.EnabledServiceInterfaces.Count > 0;
            // Makes the generated command re-ask CanViewDiagnostics, so the button's enabled state
            // follows the current value of _loaded.
            ViewDiagnosticsCommand.InvalidateCanExecute();
        }
    }

    private async ValueTask RaiseButtonsChanged()
    {
        await ButtonsChanged.InvokeAsync(this, null);
    }

    /// <summary>
    /// The toolkit source generator turns this method into ShowMapsScreenCommand, which the maps
    /// button uses; the class must stay partial for that.
    /// </summary>
    [RelayCommand]
    private Task ShowMapsScreen()
    {
        return new MapsMessage().Show();
    }

    [RelayCommand]
    private async Task ShowSetup()
    {
        // Setup is refused while the listener reports a device connecting or disconnecting; the
        // user sees an error and no navigation happens.
        if (_listener.IsDeviceBusy)
        {
            await UserNotification.ShowError(Resource.MainMenuViewModel_StartSetup_Please_wait_for_device_to_complete_connection_disconnection_before_entering_setup,
                Resource.MainMenuViewModel_ResumeHarvest_Device_Busy);
            return;
        }

        await new SetupMessage().Show();
    }

    [RelayCommand(CanExecute = nameof(CanViewDiagnostics))]
    private async Task ViewDiagnostics()
    {
        // Stops here only when a plot-collector set exists with no active collector and the
        // enabled-device count is exactly zero; a null device list makes the comparison false, so
        // that case goes on.
        if (_pluginAccessor?.Plugins?.PlotCollectors is { ActivePlotCollectorInterface: null } && _pluginAccessor.AllEnabledDeviceInterfaces?.Count == 0)
        {
            await UserNotification.ShowError(Resource.MainMenuViewModel_ShowDiagnostics_You_must_enable_a_device_to_view_diagnostics_,
                Resource.MainMenuViewModel_ShowDiagnostics_Device_connection_error);

            return;
        }

        // An active collector that is collecting is stopped first; an InvalidOperationException
        // from stopping is shown to the user, and navigation still happens afterwards.
        if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface?.CollectionEnabled == true)
        {
            try
            {
                await _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface.StopCollection();
            }
            catch (InvalidOperationException e)
            {
                await UserNotification.ShowError(e.Message, Resource.MainMenuViewModel_ShowDiagnostics_Device_connection_error);
            }
        }

        // Finally navigate to the Diagnostics page
        await new DiagnosticsMessage(true).Show();
    }

    /// <summary>
    /// Refreshes the resume button for the newly current map without holding up the code that
    /// raised the event.
    /// </summary>
    private void WhenCurrentMapChanges(object? sender, EventArgs e)
    {
        InitializeResumeButton().SafeFireAndForget();
    }

    /// <summary>
    /// Both device events re-evaluate whether the diagnostics button is visible.
    /// </summary>
    private void WhenDeviceDisabled(object? sender, DisabledEventArgs e)
    {
        InvalidateButtonStates();
    }

    private void WhenDeviceEnabled(object? sender, EnabledEventArgs e)
    {
        InvalidateButtonStates();
    }
}
