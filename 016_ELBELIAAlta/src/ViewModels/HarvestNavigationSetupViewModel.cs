/*
 * Screen view model for setting up a harvest or note-taking navigation run. It builds three child
 * setup view models (starting location, navigation pattern, note taking) and passes its own
 * lifecycle calls on to the starting-location and note-taking children. When Ok is chosen, it puts
 * a navigation result into the screen message and hides the screen. The active navigation order
 * from the plugin services decides the title format, where the observer count comes from, whether
 * a collection order is returned, and which validation runs. The title is rebuilt at construction
 * and on every storage MapInfoUpdated event; the handler is detached in Dispose.
 */
using System;
using System.Threading.Tasks;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm;
using Microsoft.Extensions.Logging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.ComponentModel;
using System.Globalization;
using DorneBex.Core;
using DorneBex.Mvvm.ViewModel;
using ELBELIA.Alta.Builtins;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.ViewModels.HarvestSetup;
using ELBELIA.Devices;
using ELBELIA.Alta.Properties;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.ViewModels;

[Injectable(InjectAs.Transient)]
public partial class HarvestNavigationSetupViewModel : ScreenViewModel<HarvestNavigationSetupMessage>
{
    private readonly IPluginAccessor _pluginAccessor;
    private readonly IMapStorageAccess _storageAccess;

    public HarvestNavigationSetupViewModel(
        IPluginAccessor pluginAccessor,
        IMapStorageAccess storageAccess,
        ILogger<HarvestNavigationSetupViewModel> logger) : base(logger)
    {
        // Both services are checked first because the child view models, the event subscription
        // and the title all use them right away.
        _pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));
        _storageAccess = storageAccess ?? throw new ArgumentNullException(nameof(storageAccess));
        
        // Each child is created once per instance and registered through DisposeWith on this view
        // model.
        StartingLocation = new StartingLocationSetupViewModel(_storageAccess).DisposeWith(this);
        NavigationPattern = new NavigationPatternSetupViewModel(_pluginAccessor).DisposeWith(this);
        NoteTakingSetup = new NoteTakingSetupViewModel().DisposeWith(this);

        // This subscription is paired with the unsubscription in Dispose.
        _storageAccess.MapInfoUpdated += WhenMapInfoUpdated;
        UpdateTitleBar();
    }
    
    /// <summary>
    /// This value is computed on every read and raises no change notification of its own.
    /// </summary>
    public bool IsRandomNavigationVisible => NavigationOrder == NavigationOrder.Random;

    public NavigationOrder NavigationOrder => _pluginAccessor.Plugins.NavigationServices.NavigationOrder;

    public NavigationPatternSetupViewModel NavigationPattern { get; }

    public StartingLocationSetupViewModel StartingLocation { get; }
    
    public NoteTakingSetupViewModel NoteTakingSetup { get; }

    [ObservableProperty]
    private string _title;

    public override async Task OnAppearing(HarvestNavigationSetupMessage message)
    {
        await base.OnAppearing(message);

        // On a reshow, the child's existing message is reused so its state carries over;
        // otherwise, or if the child has no message yet, a new message wrapping the child is
        // created.
        await StartingLocation.OnAppearing(message.IsReshow && StartingLocation.Message is not null 
            ? StartingLocation.Message : new StartingLocationSetupMessage(StartingLocation));

        await NoteTakingSetup.OnAppearing(message.IsReshow && NoteTakingSetup.Message is not null
            ? NoteTakingSetup.Message : new NoteTakingSetupMessage(NoteTakingSetup));
    }

    public override async Task OnAppeared(HarvestNavigationSetupMessage message)
    {
        await base.OnAppeared(message);

        // The child's own current Message is passed on rather than the parent's message.
        await StartingLocation.OnAppeared(StartingLocation.Message);

        await NoteTakingSetup.OnAppeared(NoteTakingSetup.Message);
    }

    public override async Task OnDisappearing(HarvestNavigationSetupMessage message, CancelEventArgs cancelEventArgs)
    {
        await base.OnDisappearing(message, cancelEventArgs);
        // The check is repeated after each step so that once the base or a child cancels, no later
        // child is told it is disappearing.
        if (cancelEventArgs.Cancel)
        {
            return;
        }

        await StartingLocation.OnDisappearing(StartingLocation.Message, cancelEventArgs);
        if (cancelEventArgs.Cancel)
        {
            return;
        }
                
        await NoteTakingSetup.OnDisappearing(NoteTakingSetup.Message, cancelEventArgs);
    }

    public override async Task OnDisappeared(HarvestNavigationSetupMessage message)
    {
        await base.OnDisappeared(message);

        await StartingLocation.OnDisappeared(StartingLocation.Message);
        
        await NoteTakingSetup.OnDisappeared(NoteTakingSetup.Message);
    }

    protected override void Dispose(bool disposing)
    {
        // The base disposal runs before the storage handler is detached.
        base.Dispose(disposing);
        _storageAccess.MapInfoUpdated -= WhenMapInfoUpdated;
    }

    /// <summary>
    /// The location must be valid first; the direction rule is only checked after that passes.
    /// </summary>
    private bool CanSelectOk()
    {
        var isValidLocation = StartingLocation.IsValidLocation();
        if (!isValidLocation)
        {
            return false;   
        }

        var isOk = IsLocationAndDirectionOk();
        return isOk;
    }

    [RelayCommand]
    private async Task Cancel()
    {
        // The callback given to TryHide only sets Canceled and leaves Result unset.
        await Message.TryHide(_ =>
        {
            Message.Canceled = true;
        });
    }

    private async Task Hide(int observerCount, NoteTakingCollectionOrder? noteTakingCollectionOrder)
    {
        var startPosition = new PlotPosition(StartingLocation.Range, StartingLocation.Row);
        // The start plot is checked against the sub-map bounds. If it is outside, an error is
        // shown and the screen stays open.
        if (SubMapInfo.IsOutSideSubMap(startPosition, _storageAccess.MapContext.SubMapContext))
        {
            UserNotificationPost.SendError(Resource.HarvestSetupViewModel_StartHarvest_The_starting_plot_is_outside_the_sub_map_boundaries_,
                Resource.HarvestSetupViewModel_StartHarvest_Harvest_Setup_Error);
            return;
        }

        // The random-navigation flag is saved before TryHide is called, so it is stored whatever
        // TryHide does next.
        await ReservedSettings.SetRandomNavigation(_storageAccess, NavigationPattern.EnableRandomNavigation);

        await Message.TryHide(m =>
        {
            m.Result = new NavigationSetupResult(
                NavigationPattern.GetNavigationData(startPosition, observerCount), 
                noteTakingCollectionOrder);
        });
    }

    private bool IsLocationAndDirectionOk()
    {
        // Straight order always passes and Random order uses the harvest check. Any other value
        // throws, and that exception would come out of the CanExecute evaluation.
        return _pluginAccessor.Plugins.NavigationServices.NavigationOrder switch
        {
            NavigationOrder.Straight => true,
            NavigationOrder.Random => IsLocationAndDirectionOkForHarvest(),
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    private bool IsLocationAndDirectionOkForHarvest()
    {
        var startPosition = new PlotPosition(StartingLocation.Range, StartingLocation.Row);
        var plotCollector = _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface;
        // Only collectors with exactly two observers are restricted; all others pass. For example,
        // on a map 10 rows wide, Left is rejected at row 10 and Right at row 1; Up is rejected at
        // the deepest range and Down at range 1.
        var isTwoObserver = plotCollector.TotalObservers == 2;
        if (isTwoObserver)
        {
            var rowsWide = _storageAccess.MapContext.MapSize.RowsWide;
            var rangesDeep = _storageAccess.MapContext.MapSize.RangesDeep;
            return NavigationPattern.PrimaryDirection switch
            {
                NavigationDirection.Left when startPosition.Row == rowsWide => false,
                NavigationDirection.Right when startPosition.Row == 1 => false,
                NavigationDirection.Up when startPosition.Range == rangesDeep => false,
                NavigationDirection.Down when startPosition.Range == 1 => false,
                _ => true
            };
        }

        return true;
    }

    [RelayCommand(CanExecute = nameof(CanSelectOk))]
    private async Task Ok()
    {
        // In Random order the observer count comes from the active collector and the collection
        // order is null. Otherwise both values come from the note-taking setup.
        var observerCount = NavigationOrder == NavigationOrder.Random
            ? _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface.TotalObservers
            : NoteTakingSetup.ObserverCount;

        var noteTakingCollectionOrder = NavigationOrder != NavigationOrder.Random
            ? (NoteTakingCollectionOrder?) NoteTakingSetup.CollectionOrder
            : null;
        
        // A grain gage in Manual mode stops the command before Hide, so nothing is saved and the
        // screen stays open.
        if (_pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface is IHMGrainGage gage &&
            gage.AutoManualMode == AutoManualMode.Manual)
        {
            UserNotificationPost.SendError(Resource.HarvestSetupViewModel_StartHarvest_The_console_must_be_in_auto_mode_before_harvest_can_be_started_,
                Resource.HarvestSetupViewModel_StartHarvest_Unable_to_startPosition_harvest_);
            return;
        }

        await Hide(observerCount, noteTakingCollectionOrder);
    }

    private void UpdateTitleBar()
    {
        var formatString = _pluginAccessor.Plugins.NavigationServices.NavigationOrder == NavigationOrder.Random
            ? Resource.HarvestSetupHeaderFormat
            : Resource.NoteTakingSetupHeaderFormat;

        // The sub-map name is used when a sub-map context exists; if MapContext is null, the name
        // is null and string.Format puts an empty string in its place.
        var mapName = _storageAccess.MapContext?.SubMapContext != null
            ? _storageAccess.MapContext?.SubMapContext.Name
            : _storageAccess.MapContext?.Name;

        Title = string.Format(CultureInfo.CurrentCulture, formatString, mapName);
    }

    private void WhenMapInfoUpdated(object sender, MapInfoUpdatedEventArgs e)
    {
        // The sender and event data are ignored; any map info change rebuilds the whole title.
        UpdateTitleBar();
    }
}
