/*
 * Drives the main menu. It merges buttons from every enabled IMainMenuButtonProvider plugin into
 * one list, sorted by SortOrder and bound on the UI dispatcher. _buttonMap records which buttons
 * each provider last contributed, so a provider's refresh or removal changes only its own entries
 * in _mainButtonsSource. Each time the screen has appeared, LoadButtons rebuilds the list.
 * Provider, service and device events keep it current after that. The StartNewHarvest and
 * ViewSetup commands check the device state and the navigation order before they show the next
 * screen; ViewMaps navigates with no checks.
 */
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using DynamicData.Binding;
using ELBELIA.Alta.Builtins;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using ELBELIA.Alta.ViewModels.Maps;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Plugins.Listeners;
using Resource = ELBELIA.Alta.Properties.Resource;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.ViewModels;

[Injectable(InjectAs.Transient)]
public sealed partial class MainMenuViewModel : ScreenViewModel<MainMenuMessage>, IMainMenuViewModel, IScreenChangeMessageDefaultProvider
{
    /// <summary>
    /// Throws ArgumentNullException for a null plugin accessor, connection listener or settings;
    /// the locator is used without a check.
    /// </summary>
    public MainMenuViewModel(IPluginAccessor pluginAccessor, IDeviceConnectionListener connectionListener,
        IViewModelLocator locator, IAsyncDispatcher dispatcher, ISettings settings)
    {
        _pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));
        _connectionListener = connectionListener ?? throw new ArgumentNullException(nameof(connectionListener));
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        ResumeButton = locator.GetViewModel<ResumeHarvestButton>();

        if (_pluginAccessor is not null)
        {
            // Device enable and disable events and changes of the active collector all share one
            // handler, which refreshes NavigationOrder and the command states.
            _connectionListener.DeviceEnabled += WhenDeviceConnectionChanges!;
            _connectionListener.DeviceDisabled += WhenDeviceConnectionChanges!;
            _pluginAccessor.Plugins.PlotCollectors.ActiveCollectorChanged += WhenDeviceConnectionChanges!;
        }

        _mainButtonsSource =
            new SourceList<MainMenuButton>().DisposeWith(this);

        // DynamicData pipeline: changes are sorted ascending by SortOrder and moved to the UI
        // thread, then bound to _mainButtons. When one change set holds more than 25 changes, the
        // bound collection gets a reset instead of single changes.
        _mainButtonsSource.Connect()
            .Sort(SortExpressionComparer<MainMenuButton>.Ascending(x => x.SortOrder))
            .ObserveOnUI(dispatcher)
            .Bind(out _mainButtons, 25)
            .Subscribe()
            .DisposeWith(this);
    }
    /// <summary>
    /// Unhooks every handler the constructor and AttachButtons added, including one ButtonsChanged
    /// handler for each provider still in the map, and the MainMenuButtonServices handlers added in
    /// LoadButtons.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        _connectionListener.DeviceEnabled -= WhenDeviceConnectionChanges!;
        _connectionListener.DeviceDisabled -= WhenDeviceConnectionChanges!;
        _pluginAccessor.Plugins.PlotCollectors.ActiveCollectorChanged -= WhenDeviceConnectionChanges!;
        // Only providers still in the map are reached here; DetachButtons has already unhooked the
        // ones it removed.
        _buttonMap.Keys.ForEach(p => p.ButtonsChanged -= WhenProviderButtonsChanged!);
        _pluginAccessor.Plugins.MainMenuButtonServices.ServiceEnabled -= WhenMainMenuButtonServiceEnabled!;
        _pluginAccessor.Plugins.MainMenuButtonServices.ServiceDisabled -= WhenMainMenuButtonServiceDisabled!;
    }
    public override async Task OnAppeared(MainMenuMessage message)
    {
        await base.OnAppeared(message);
        // Runs on every appearance, so returning to the menu fetches fresh buttons from every
        // provider.
        await LoadButtons();
    }
    private bool CanStartNewHarvest() => true;
    private bool CanViewSetup() => true;
    private async Task LoadButtons()
    {
        // Each handler is removed before it is added, so however often the screen appears, one
        // enable or disable event runs AttachButtons or DetachButtons once.
        _pluginAccessor.Plugins.MainMenuButtonServices.ServiceEnabled -= WhenMainMenuButtonServiceEnabled!;
        _pluginAccessor.Plugins.MainMenuButtonServices.ServiceDisabled -= WhenMainMenuButtonServiceDisabled!;
        _pluginAccessor.Plugins.MainMenuButtonServices.ServiceEnabled += WhenMainMenuButtonServiceEnabled!;
        _pluginAccessor.Plugins.MainMenuButtonServices.ServiceDisabled += WhenMainMenuButtonServiceDisabled!;

        // Keys is a snapshot, so DetachButtons can remove map entries during this loop. The list
        // is emptied of provider buttons before the rebuild.
        _buttonMap.Keys.ForEach(DetachButtons);

        foreach (var p in _pluginAccessor.Plugins.MainMenuButtonServices.EnabledServiceInterfaces)
        {
            // Providers are awaited one at a time, so each OnLoad finishes before the next starts.
            await AttachButtons(p);
        }
    }
    private void WhenMainMenuButtonServiceDisabled(object sender, PluginServiceEventArgs<IMainMenuButtonProvider> e)
    {
        DetachButtons(e.Service.ServiceInterface);
    }
    /// <summary>
    /// If the provider has no map entry, only the handler is removed and the list is left
    /// unchanged.
    /// </summary>
    private void DetachButtons(IMainMenuButtonProvider serviceServiceInterface)
    {
        serviceServiceInterface.ButtonsChanged -= WhenProviderButtonsChanged!;
        if (_buttonMap.TryRemove(serviceServiceInterface, out var removed))
        {
            _mainButtonsSource.RemoveMany(removed);
        }
    }
    /// <summary>
    /// Events from a sender that is not a provider are ignored. Otherwise the provider's buttons
    /// are reloaded inside the event's HandleAsync.
    /// </summary>
    private async void WhenProviderButtonsChanged(object sender, AsyncEventArgs e)
    {
        if (sender is not IMainMenuButtonProvider provider)
        {
            return;
        }

        await e.HandleAsync(async () => await AttachButtons(provider));
    }
    private async void WhenMainMenuButtonServiceEnabled(object sender, PluginServiceEventArgs<IMainMenuButtonProvider> e)
    {
        await e.HandleAsync(async () => await AttachButtons(e.Service.ServiceInterface));
    }
    /// <summary>
    /// ButtonsChanged is unhooked for the duration, so OnLoad or the list update cannot re-enter
    /// this method for the same provider. The finally block hooks it again even if OnLoad throws.
    /// </summary>
    private async Task AttachButtons(IMainMenuButtonProvider provider)
    {
        try
        {
            provider.ButtonsChanged -= WhenProviderButtonsChanged!;

            await provider.OnLoad(this);

            var buttons = provider.Buttons;

            // Diff against the buttons stored last time. With old [A, B] and new [B, C], A is
            // removed, C is added, B stays in place, and the map then stores [B, C]. Except uses
            // default equality and drops duplicates.
            if (_buttonMap.TryRemove(provider, out var removed))
            {
                var newButtons = buttons.Except(removed).ToList();
                var removedButtons = removed.Except(buttons).ToList();
                var currentButtons = buttons.ToList();
                _mainButtonsSource.RemoveMany(removedButtons);
                _mainButtonsSource.AddRange(newButtons);
                _buttonMap.AddOrUpdate(provider, _ => currentButtons, (_,_) => currentButtons);
            }
            else
            {
                var newButtons = provider.Buttons.ToList();
                _mainButtonsSource.AddRange(newButtons);
                _buttonMap.AddOrUpdate(provider, _ => newButtons, (_, _) => newButtons);
            }
        }
        finally
        {
            provider.ButtonsChanged += WhenProviderButtonsChanged!;
        }
    }

    [RelayCommand(CanExecute = nameof(CanStartNewHarvest))]
    private async Task StartNewHarvest()
    {
        // The checks run in order and the first that fails shows a message and stops: device busy,
        // then no active collector unless the order is Unsequenced, then a Sequenced order with a
        // collector that has zero observers.
        if (_connectionListener.IsDeviceBusy)
        {
            await UserNotification.ShowWarning(Resource.MainMenuViewModel_StartNewHarvest_Please_wait_for_device_to_complete_connection_disconnection, Resource.MainMenuViewModel_ResumeHarvest_Device_Busy);
            return;
        }

        if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is null && NavigationOrder != NavigationOrder.Unsequenced)
        {
            await UserNotification.ShowError(Resource.MainMenuViewModel_StartNewHarvest_You_must_enable_a_GrainGage_to_continue_, Resource.MainMenuViewModel_ShowDiagnostics_Device_connection_error);
            return;
        }

        if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is not null && NavigationOrder == NavigationOrder.Sequenced &&
            _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface.TotalObservers == 0)
        {
            await UserNotification.ShowError(Resource.DeviceDoesNotSupportHarvest, Resource.IncompatibleDevice);
            return;
        }

        // A null collector reaches this line only when NavigationOrder is Unsequenced, so the
        // remembered last device is cleared and saved before map selection opens.
        if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is null)
        {
            _settings.LastDevice = null;
            _settings.Save();
        }

        var message = new MapSelectionMessage();
        await message.Show();
    }

    [RelayCommand]
    private async Task ViewMaps()
    {
        var message = new MapsMessage();
        await message.Show();
    }

    [RelayCommand(CanExecute = nameof(CanViewSetup))]
    private async Task ViewSetup()
    {
        // Setup is refused only while the device is busy connecting or disconnecting; being
        // disconnected does not block it.
        if (_connectionListener.IsDeviceBusy)
        {
            await UserNotification.ShowError(Resource.MainMenuViewModel_StartSetup_Please_wait_for_device_to_complete_connection_disconnection_before_entering_setup, Resource.MainMenuViewModel_ResumeHarvest_Device_Busy);
            return;
        }

        var message = new SetupMessage();
        await message.Show();
    }
    private void WhenDeviceConnectionChanges(object sender, EventArgs e)
    {
        // NavigationOrder has no backing field and is read from the plugin services each time, so
        // its change has to be announced by hand here.
        OnPropertyChanged(nameof(NavigationOrder));
        // The commands re-query their CanExecute methods; those shown return true.
        StartNewHarvestCommand.NotifyCanExecuteChanged();
        ViewMapsCommand.NotifyCanExecuteChanged();
        ViewSetupCommand.NotifyCanExecuteChanged();
    }

    private readonly IDeviceConnectionListener _connectionListener;
    private readonly ReadOnlyObservableCollection<MainMenuButton> _mainButtons;
    private readonly SourceList<MainMenuButton> _mainButtonsSource;
    private readonly IPluginAccessor _pluginAccessor;
    private readonly ISettings _settings;
    /// <summary>
    /// Each provider mapped to the button list it last added to _mainButtonsSource; AttachButtons
    /// uses it for diffs and DetachButtons for removal.
    /// </summary>
    private readonly ConcurrentDictionary<IMainMenuButtonProvider, List<MainMenuButton>> _buttonMap = new();
    public NavigationOrder NavigationOrder => _pluginAccessor.Plugins.NavigationServices.NavigationOrder;
    public ResumeHarvestButton ResumeButton { get; }
    public IReadOnlyList<MainMenuButton> MainButtons => _mainButtons;

    /// <summary>
    /// Supplies a plain MainMenuMessage when this screen needs a default message.
    /// </summary>
    IScreenChangeMessage IScreenChangeMessageDefaultProvider.CreateScreenMessage()
    {
        return new MainMenuMessage();
    }
}
