/*
 * A screen view model where the user picks a start plot on a child spatial screen and a navigation
 * pattern, then stores the resulting navigation and closes its message with it. When the screen
 * appears, the model loads the map info and places a cycle lock. It then selects the navigator's
 * current observer plot and subscribes to navigator, selection and error events. Each of those
 * events re-evaluates whether Ok can run, and OnDisappeared and Dispose detach them again. Ok and
 * Close both end in Hide, which releases the cycle lock and hides the message, marking it canceled
 * only for Close.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Builtins;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.ViewModels.Spatial;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.ViewModels;

[Injectable(InjectAs.Transient)]
public sealed partial class NavigationRelocationViewModel : ScreenViewModel<NavigationRelocationMessage>
{
    private readonly CycleButtonStateMachine _cycleButtonStateMachine;
    private readonly IAsyncDispatcher _dispatcher;
    private readonly INavigatorActivator _navigatorActivator;
    private readonly IPluginAccessor _pluginAccessor;
    private readonly IMapStorageAccess _storageAccess;

    [ObservableProperty]
    private MapInfo _currentMapInfo;
    [ObservableProperty]
    private double _mapWidth;
    /// <summary>
    /// Not readonly because WhenNavigatorChanges replaces it with the activator's current
    /// navigator, which may be null.
    /// </summary>
    private INavigator? _navigator;

    /// <summary>
    /// Backing field for SliderWidth, which never stores more than 100.
    /// </summary>
    private double _sliderWidth;
    [ObservableProperty]
    private SpatialScreenViewModel _spatialScreen;
    
    public NavigationRelocationViewModel(IPluginAccessor pluginAccessor, IMapStorageAccess mapStorageAccess, INavigatorActivator navigatorActivator, INavigator navigator, IViewModelLocator viewModelLocator, IAsyncDispatcher dispatcher)
    {
        _pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));
        _storageAccess = mapStorageAccess ?? throw new ArgumentNullException(nameof(mapStorageAccess));
        _navigatorActivator = navigatorActivator ?? throw new ArgumentNullException(nameof(navigatorActivator));
        _navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        NavigationPatternSetupViewModel = new NavigationPatternSetupViewModel(pluginAccessor).DisposeWith(this);

        SpatialScreen = viewModelLocator.GetViewModel<SpatialScreenViewModel>(ViewContext.None).DisposeWith(this);
        RangeRowInputHelper = new SpatialRangeRowInputHelper(SpatialScreen).DisposeWith(this);
        _cycleButtonStateMachine = viewModelLocator.GetViewModel<CycleButtonStateMachine>(MelbevoViewContext.Harvest);
    }

    public SpatialRangeRowInputHelper RangeRowInputHelper { get; }
    
    public NavigationPatternSetupViewModel NavigationPatternSetupViewModel { get; }

    public double SliderWidth
    {
        get => _sliderWidth;
        // The value is clamped on the way in, so setting 150 stores 100 and setting 80 stores 80.
        set => SetProperty(ref _sliderWidth, Math.Min(value, 100));
    }

    /// <summary>
    /// The slider follows a quarter of the map width: a width of 240 gives 60, and a width of 600
    /// gives 150, which SliderWidth caps at 100.
    /// </summary>
    partial void OnMapWidthChanged(double value) => SliderWidth = value / 4;

    private void WhenErrorsChanged(object? sender, DataErrorsChangedEventArgs e) => InvalidateCommands();

    private void WhenNavigationPatternSetupPropertyChanges(object? sender, PropertyChangedEventArgs e)
    {
        // Only these four pattern properties re-evaluate the Ok command; changes to any other
        // property are ignored.
        switch (e.PropertyName)
        {
            case nameof(NavigationPatternSetupViewModel.PatternSelection):
            case nameof(NavigationPatternSetupViewModel.PrimaryDirection):
            case nameof(NavigationPatternSetupViewModel.SecondaryDirection):
            case nameof(NavigationPatternSetupViewModel.EnableRandomNavigation):
                InvalidateCommands();
                break;
        }
    }

    private void WhenSelectedPlotChanges(object? sender, SelectedPlotChangedEventArgs e) => InvalidateCommands();

    private void InvalidateCommands() => OkCommand.InvalidateCanExecute();

    /// <summary>
    /// Ok is enabled only while the spatial screen reports no range or row error and a map context
    /// is loaded.
    /// </summary>
    public bool CanSelectOk()
    {
        return SpatialScreen is { RangeHasError: false, RowHasError: false } && _storageAccess?.MapContext != null;
    }

    [RelayCommand]
    public Task Close()
    {
        return Hide(null, true);
    }

    /// <summary>
    /// Releases the lock placed in OnAppeared before hiding, so both the Ok path and the Close path
    /// give it back.
    /// </summary>
    public Task Hide(NavigationSetupResult? navigationData, bool canceled)
    {
        _cycleButtonStateMachine?.ReleaseCycleLock(this);
        return Message.TryHide<NavigationRelocationMessage>(m =>
        {
            m.Result = navigationData;
            m.Canceled = canceled;
        });
    }

    [RelayCommand(CanExecute = nameof(CanSelectOk))]
    public async Task Ok()
    {
        // A plot outside the sub map is rejected with an error, and the screen stays open without
        // storing anything.
        if (SubMapInfo.IsOutSideSubMap(SpatialScreen.SelectedPlot, _storageAccess.MapContext.SubMapContext))
        {
            await UserNotification.ShowError(Resource.NavigationLocationViewModel_OkSelected_Select_a_plot_that_is_within_the_sub_map, Resource.NavigationLocationViewModel_OkSelected_Out_of_bounds);
            return;
        }

        var position = new PlotPosition(SpatialScreen.SelectedPlot.Range, SpatialScreen.SelectedPlot.Row);
        // The observer count comes from the active plot collector, falling back to the navigator's
        // count when no collector is active.
        var totalObservers = _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface?.TotalObservers ??
                            _navigator.NumberOfObservers;
        var navigationData = NavigationPatternSetupViewModel.GetNavigationData(position, totalObservers);

        // The navigation is stored with the active service name, its order, the local time and the
        // serialized data before collection is restarted or the screen is hidden.
        await _storageAccess.Storage.AddOrUpdateExecutedNavigations(new ExecutedNavigationData(_navigatorActivator.ActiveNavigationService.Name, navigationData.NavigationOrder, DateTime.Now, navigationData.Serialize()));
        
        // Collection is restarted only for manual navigation order, when a collector exists with
        // collection disabled, and the start button is hidden. The == false tests are not met when
        // the collector or the state machine is null.
        if (_pluginAccessor.Plugins.NavigationServices.NavigationOrder == NavigationOrder.Manual 
            && _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface?.CollectionEnabled == false
            && _cycleButtonStateMachine?.IsStartVisible == false)
        {
            // The progress message stays shown until the awaited restart finishes and the using
            // block disposes it.
            await using var msg = await ProgressMessage.ShowAsync();
            // The restart runs on the thread pool, and any exception is shown to the user instead
            // of propagating, so Hide below still runs.
            await Task.Run(async () =>
            {
                try
                {
                    await _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface!.StartCollection();
                }
                catch (Exception e)
                {
                    await UserNotification.ShowError(e.Message, Resource.NavigationLocationViewModel_OkSelected_Failed_to_re_enable_collection);
                }
            });
        }

        await Hide(new NavigationSetupResult(navigationData, null), false);
    }

    /// <summary>
    /// The order matters here. SetupNavigation needs the Message set by the base call, and the view
    /// is fitted only after the child screen has appeared. Handlers are attached last, and the
    /// final invalidation sets Ok's state from the values loaded here.
    /// </summary>
    public override async Task OnAppeared(NavigationRelocationMessage message)
    {
        await base.OnAppeared(message);
        CurrentMapInfo = await _storageAccess.CachedStorage.GetMapInfo();
        _cycleButtonStateMachine?.PlaceCycleLock(this);
        await SetupNavigation();
        await SpatialScreen.OnAppeared(SpatialScreen.Message);
        await SpatialScreen.ChangeSpatialViewLocation(SpatialViewLocation.BestFit);

        _navigatorActivator.NavigatorChanged += WhenNavigatorChanges;
        if(_navigator != null)
        {
            _navigator.PlotChanged += WhenNavigatorPlotChanges;
        }

        SpatialScreen.SelectedPlotChanged += WhenSelectedPlotChanges;
        SpatialScreen.ErrorsChanged += WhenErrorsChanged;
        NavigationPatternSetupViewModel.PropertyChanged += WhenNavigationPatternSetupPropertyChanges;
        NavigationPatternSetupViewModel.ErrorsChanged += WhenErrorsChanged;
        InvalidateCommands();
    }

    /// <summary>
    /// The child spatial screen receives a freshly created screen message on each appearance.
    /// </summary>
    public override async Task OnAppearing(NavigationRelocationMessage message)
    {
        await base.OnAppearing(message);
        await SpatialScreen.OnAppearing(SpatialScreen.CreateScreenMessage());
    }

    /// <summary>
    /// Mirrors the subscriptions made in OnAppeared so a hidden screen stops reacting to navigator
    /// and selection events.
    /// </summary>
    public override async Task OnDisappeared(NavigationRelocationMessage message)
    {
        await base.OnDisappeared(message);
        _navigatorActivator.NavigatorChanged -= WhenNavigatorChanges;
        if(_navigator != null)
        {
            _navigator.PlotChanged -= WhenNavigatorPlotChanges;
        }

        SpatialScreen.SelectedPlotChanged -= WhenSelectedPlotChanges;
        SpatialScreen.ErrorsChanged -= WhenErrorsChanged;
        NavigationPatternSetupViewModel.PropertyChanged -= WhenNavigationPatternSetupPropertyChanges;
        NavigationPatternSetupViewModel.ErrorsChanged -= WhenErrorsChanged;
        await SpatialScreen.OnDisappeared(SpatialScreen.Message);
    }

    /// <summary>
    /// The child screen can veto first; if it sets Cancel, the base disappearing step is skipped.
    /// </summary>
    public override async Task OnDisappearing(NavigationRelocationMessage message, CancelEventArgs cancelEventArgs)
    {
        await SpatialScreen.OnDisappearing(SpatialScreen.Message, cancelEventArgs);
        if (cancelEventArgs.Cancel)
        {
            return;
        }

        await base.OnDisappearing(message, cancelEventArgs);
    }


    /// <summary>
    /// Detaches the same handlers again so they are removed even when the model is disposed without
    /// OnDisappeared running.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            SpatialScreen.SelectedPlotChanged -= WhenSelectedPlotChanges;
            SpatialScreen.ErrorsChanged -= WhenErrorsChanged;
            NavigationPatternSetupViewModel.PropertyChanged -= WhenNavigationPatternSetupPropertyChanges;
            NavigationPatternSetupViewModel.ErrorsChanged -= WhenErrorsChanged;
            _navigatorActivator.NavigatorChanged -= WhenNavigatorChanges;
            if(_navigator != null)
            {
                _navigator.PlotChanged -= WhenNavigatorPlotChanges;
            }
        }

        base.Dispose(disposing);
    }

    private async Task SetupNavigation()
    {
        // Without a message there is no navigation service to configure, so nothing is selected.
        if (Message == null)
            return;

        // Selects the navigator's current observer plot, then configures the pattern setup for the
        // message's navigation service.
        await SpatialScreen.SelectPlot(_navigator.CurrentObserverPlot);
        NavigationPatternSetupViewModel.SetupNavigation(Message.NavigationService);
    }

    /// <summary>
    /// Moves the PlotChanged subscription from the old navigator to the new one, then hands the
    /// reselection of the current observer plot to the event's HandleAsync.
    /// </summary>
    private async void WhenNavigatorChanges(object? sender, AsyncEventArgs e)
    {
        if (_navigator != null)
        {
            _navigator.PlotChanged -= WhenNavigatorPlotChanges;
        }
        _navigator = _navigatorActivator.Navigator;
        if (_navigator != null)
        {
            _navigator.PlotChanged += WhenNavigatorPlotChanges;
            await e.HandleAsync(async () => await SpatialScreen.SelectPlot(_navigator.CurrentObserverPlot));
        }
    }

    private async void WhenNavigatorPlotChanges(object? sender, PlotChangedEventArgs e)
    {
        // Events without a current observer plot are ignored.
        if ((e == null) || (e.CurrentObserverPlot == null)) 
            return;
        await e.HandleAsync(async () =>
        {
            // Runs SetupNavigation again through the dispatcher, which redoes both the plot
            // selection and the pattern setup.
            await _dispatcher.BeginInvoke(SetupNavigation);
        });
    }
}
