using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ELBELIA.Alta.Harvest;
using ELBELIA.Alta.Logging;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.NoteTaking;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.ViewModels.Spatial;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;
using IViewModelLocator = DorneBex.Mvvm.IViewModelLocator;

namespace ELBELIA.Alta.ViewModels;

[Injectable(InjectAs.Transient)]
public partial class CombineObservationsViewModel : ScreenViewModel<CombineObservationsMessage>
{
    /// <summary>
    /// Logging.
    /// </summary>
    private readonly IBackupLog _backupLog;

    private readonly IAsyncDispatcher _dispatcher;

    /// <summary>
    /// State machine information.
    /// </summary>
    private readonly CycleButtonStateMachine? _cycleButtonStateMachine;

    /// <summary>
    /// Gets the floating tenkey view model.
    /// </summary>
    private readonly IFloatingTenKey _floatingTenKey;

    /// <summary>
    /// Gets the identifier context.
    /// </summary>
    private readonly IIdentifierContext _identifierContext;

    /// <summary>
    /// Logging.
    /// </summary>
    private readonly ILoggerFactory _loggerFactory;

    /// <summary>
    /// Gets the navigator.
    /// </summary>
    private readonly INavigator _navigator;

    /// <summary>
    /// Gets the note taking navigator.
    /// </summary>
    private readonly INoteTakingNavigator _noteTakingNavigator;

    /// <summary>
    /// Conccurrency locker for autosaving quick notes.
    /// </summary>
    private readonly SemaphoreSlim _quickNoteSaveGate = new(1, 1);

    /// <summary>
    /// Map storage access.
    /// </summary>
    private readonly IMapStorageAccess _storageAccess;

    /// <summary>
    /// Gets the template context.
    /// </summary>
    private readonly ITemplateContext _templateContext;

    /// <summary>
    /// Whether automatic entry mode is enabled or not.
    /// </summary>
    [ObservableProperty]
    private bool _automaticEntryEnabled;

    /// <summary>
    /// When to display traits.
    /// </summary>
    private TraitCollectionTime _collectionTime;

    /// <summary>
    /// A grid size meta for moving and resizing the combine observation traits.
    /// </summary>
    [ObservableProperty]
    private GridLength _combineObservationGridLength;

    /// <summary>
    /// A collection of traits that support combining two observations.
    /// If <see cref="CombineObservationViewModel.PreviousPosition"/> is null, this means we are only collecting observations for the current plot.
    /// Otherwise, opening this lightbox editor means we are re-inputting old observations from the previous plot, combining two trait observations.
    /// </summary>
    [ObservableProperty]
    private List<CombineObservationViewModel>? _combineObservations;

    /// <summary>
    /// Current map info.
    /// </summary>
    [ObservableProperty]
    private MapInfo? _currentMapInfo;

    /// <summary>
    /// The header at the top of the combine view.
    /// </summary>
    private string? _headerText;

    /// <summary>
    /// Tracks whether we need to ignore an autocomplete focus event when initializing fields
    /// </summary>
    private bool _initializing;

    /// <summary>
    /// Gets or sets the last event value.
    /// </summary>
    private CombineObservationValue _lastEventValue;

    /// <summary>
    /// Tracks the plots we have edited while moving forward in automatic entry mode to track we only edit each once.
    /// </summary>
    private Stack<PlotPosition>? _plotsEdited;

    /// <summary>
    /// Tracks the plots that we are editing while moving forward in automatic entry mode to track we edit each only once.
    /// </summary>
    private Stack<PlotPosition>? _plotsToEdit;

    /// <summary>
    /// Gets or sets whether we should prevent the move next event from moving forward.
    /// </summary>
    private bool _preventMoveNext;

    /// <summary>
    /// Current quick note check.
    /// </summary>
    private string? _quickNote;

    /// <summary>
    /// Original quick note check.
    /// </summary>
    private string? _quickNoteOriginal;

    /// <summary>
    /// Gets or sets whether we artifically reached the max range/row. In this case, save is allowed to be enabled even though it artifically reached the last plot/range.
    /// </summary>
    private bool _reachedEnd;

    /// <summary>
    /// Gets or sets a spatial screen view model for changing the location of the plot while this lightbox is displayed.
    /// </summary>
    [ObservableProperty]
    private SpatialScreenViewModel _spatialScreen;

    private int _totalPlotsToEdit;

    /// <summary>
    /// Initializes a new instance of the <see cref="CombineObservationsViewModel"/> class.
    /// </summary>
    /// <param name="mapStorageAccess">The map storage access object.</param>
    /// <param name="navigator">The navigator object.</param>
    /// <param name="noteTakingNavigator">The note taking navigator object.</param>
    /// <param name="identifierContext">The identifier context object.</param>
    /// <param name="templateContext">The template context object.</param>
    /// <param name="viewModelLocator">The view model locator.</param>
    /// <param name="floatingTenKey">The floating ten key object.</param>
    /// <param name="backupLog">The log.</param>
    /// <param name="dispatcher">Provides an object to manage dispatcher work.</param>
    /// <param name="loggerFactory">Provides a object for logging purposes.</param>
    /// <exception cref="ArgumentNullException">
    /// mapStorageAccess
    /// or
    /// floatingTenKey
    /// or
    /// navigator
    /// or
    /// noteTakingNavigator
    /// or
    /// identifierContext
    /// or
    /// templateContext
    /// or
    /// backupLog
    /// or
    /// dispatcher
    /// or
    /// loggerFactory
    /// </exception>
    public CombineObservationsViewModel(
        IMapStorageAccess mapStorageAccess,
        INavigator navigator,
        INoteTakingNavigator noteTakingNavigator,
        IIdentifierContext identifierContext,
        ITemplateContext templateContext,
        IViewModelLocator viewModelLocator,
        IFloatingTenKey floatingTenKey,
        IBackupLog backupLog,
        IAsyncDispatcher dispatcher,
        ILoggerFactory loggerFactory)
        : base(loggerFactory)
    {
        ArgumentNullException.ThrowIfNull(viewModelLocator);
        _storageAccess = mapStorageAccess ?? throw new ArgumentNullException(nameof(mapStorageAccess));
        _floatingTenKey = floatingTenKey ?? throw new ArgumentNullException(nameof(floatingTenKey));
        _navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        _noteTakingNavigator = noteTakingNavigator ?? throw new ArgumentNullException(nameof(noteTakingNavigator));
        // Only longitudinal navigation gets the cycle state machine. Every use of it is
        // null-conditional or null-checked.
        if (_navigator.NavigationOrder is NavigationOrder.Longitudinal)
        {
            _cycleButtonStateMachine = viewModelLocator.GetViewModel<CycleButtonStateMachine>(MelbevoViewContext.Harvest, false);
        }

        _identifierContext = identifierContext ?? throw new ArgumentNullException(nameof(identifierContext));
        _templateContext = templateContext ?? throw new ArgumentNullException(nameof(templateContext));

        _backupLog = backupLog ?? throw new ArgumentNullException(nameof(backupLog));
        _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        _loggerFactory = loggerFactory ?? throw new ArgumentNullException(nameof(loggerFactory));

        CombineObservationGridLength = new GridLength(0, GridUnitType.Auto);

        floatingTenKey.IsVisibleChanged += OnTenKeyVisibilityChanged;
        _templateContext.TemplateChanged += WhenTemplateChanges;

        // The spatial screen is disposed together with this view model.
        SpatialScreen = viewModelLocator.GetViewModel<SpatialScreenViewModel>(DorneBex.Mvvm.ViewContextHub.CurrentContext, true).DisposeWith(this);
        SpatialScreen.SelectedPlotChanged += OnSelectedPlotChanged;

        RangeRowInputHelper = new SpatialRangeRowInputHelper(SpatialScreen);
    }

    /// <summary>
    /// Gets the helper that is internally frequently used to track input of spatial range & row.
    /// </summary>
    public SpatialRangeRowInputHelper RangeRowInputHelper { get; }

    /// <summary>
    /// Gets or sets the header text at the top of the combine view.
    /// </summary>
    public string? HeaderText
    {
        get => _headerText;
        set
        {
            // Pre- and post-plot modes wrap the value in a localized format. The untimed mode uses
            // it as is, and any other value throws.
            string? newNote = _collectionTime switch
            {
                TraitCollectionTime.PrePlot => string.Format(CultureInfo.CurrentCulture, Resource.CombineObservationsViewModel_HeaderText_Pre_Harvest__0_, value),
                TraitCollectionTime.PostPlot => string.Format(CultureInfo.CurrentCulture, Resource.CombineObservationsViewModel_HeaderText_Post_Harvest__0_, value),
                TraitCollectionTime.None => value,
                _ => throw new ArgumentOutOfRangeException()
            };
            SetProperty(ref _headerText, newNote);
        }
    }

    /// <summary>
    /// Gets a value indicating whether the floating ten key view is visible.
    /// </summary>
    public bool IsTenKeyVisible => _floatingTenKey.IsVisible;

    /// <summary>
    /// Gets or sets the quick note.
    /// </summary>
    public string? QuickNote
    {
        get => _quickNote;
        set
        {
            OnPropertyChanging();
            // A blank entry becomes null only when the plot had no stored note. If a note was
            // stored, the blank is kept, so SaveQuickNotes can see the difference from the
            // original and delete the note.
            _quickNote = string.IsNullOrWhiteSpace(value) && null == _quickNoteOriginal
                ? null
                : value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Gets the lightbox view message to send to this lightbox view model.
    /// </summary>
    /// <param name="plotsToEdit">The plots to edit.</param>
    /// <param name="collectionTime">The trait collection time.</param>
    /// <returns></returns>
    public static CombineObservationsMessage GetLightboxMessage(IList<PlotPosition> plotsToEdit = null, TraitCollectionTime collectionTime = TraitCollectionTime.Both)
    {
        return new CombineObservationsMessage(collectionTime, plotsToEdit);
    }

    /// <summary>
    /// Hides the lightbox view without save any combine observation values.
    /// </summary>
    /// <returns>
    /// A task for async purposes.
    /// </returns>
    [RelayCommand]
    public async Task Cancel()
    {
        await Hide();
        if (_navigator.NavigationOrder is NavigationOrder.Longitudinal)
        {
            _floatingTenKey.Hide();
        }
    }

    /// <summary>
    /// Forces hiding of this view model from sub class / calling instances.
    /// </summary>
    /// <returns>
    /// Task object for async purposes.
    /// </returns>
    public Task Hide()
    {
        return Message.TryHide<CombineObservationsMessage>();
    }

    /// <summary>
    /// Fires after screen transition complete.
    /// Override as needed by subclasses.
    /// All overrides of this method should call this first.
    /// </summary>
    /// <param name="message">The screen appear message.</param>
    /// <returns>
    /// A task for async purposes.
    /// </returns>
    public override async Task OnAppeared(CombineObservationsMessage message)
    {
        await base.OnAppeared(message);
        await SpatialScreen.OnAppeared(SpatialScreen.Message!);
        await SpatialScreen.ChangeSpatialViewLocation(SpatialViewLocation.TitleCenterHeader);
        // Resubscribed only when the Id1 attribute is loaded. Removing first keeps the handler
        // from being attached twice.
        if (SpatialScreen.Attributes.Any(attribute => attribute.Attribute.Equals(_identifierContext.Id1)))
        {
            // If this attribute wasn't not loaded, this event otherwise wouldn't get subscribed to until the combine observations
            // initialization event
            SpatialScreen.SelectedPlotChanged -= OnSelectedPlotChanged;
            SpatialScreen.SelectedPlotChanged += OnSelectedPlotChanged;
        }

        // If the combine observations are already loaded for the correct data collection time (and the combine observations count
        // is not out of sync with the template), and the last screen was not combine observations (e.g. user navigated back from
        // the combine observations view), simply reset the selected plot to the current plot
        if (CombineObservations is not null && _collectionTime is TraitCollectionTime.None && message.CollectionTime == TraitCollectionTime.None && CombineObservations.Count == _templateContext.CustomTraits.Count)
        {
            // The counts already match, so here this checks membership. A trait that is missing
            // from the template forces a rebuild.
            bool countNotInSync = CombineObservations.Any(obs => !_templateContext.CustomTraits.Contains(obs.Trait));
            if (!countNotInSync)
            {
                await ResetSelectedPlot();
                // AfterHidden is registered on both paths so the cycle lock is always released
                // when the lightbox hides.
                message.AfterHidden(async m => await OnLightboxHide(m));
                return;
            }
        }

        message.AfterHidden(async m => await OnLightboxHide(m));
        // This must be set before UpdateViewTemplate, because HeaderText and SetupCurrentTemplate
        // both read it.
        _collectionTime = message.CollectionTime;
        await UpdateViewTemplate(message);
    }

    /// <inheritdoc/>
    public override async Task OnAppearing(CombineObservationsMessage message)
    {
        // Cleared again once the show transition completes. Until then, focus events raised while
        // the fields load must not trigger quick-note saves.
        _initializing = true;
        message.AfterShown(_ => _initializing = false);

        _dispatcher.Invoke(() => QuickNote = _quickNote = null);
        var spatialMessage = SpatialScreen.CreateScreenMessage();

        await SpatialScreen.OnAppearing(spatialMessage);
        await base.OnAppearing(message);
    }

    /// <summary>
    /// Fires after screen transition complete of appearing.
    /// Override as needed by subclasses to provide custom logic that needs to run after transition
    /// is complete, but does not need to block screen showing.
    /// All overrides of this method should call this first.
    /// </summary>
    /// <param name="message">The screen disappear message.</param>
    /// <returns>
    /// A task for async purposes.
    /// </returns>
    public override async Task OnDisappeared(CombineObservationsMessage message)
    {
        if (SpatialScreen is not null)
        {
            SpatialScreen.SelectedPlotChanged -= OnSelectedPlotChanged;
            await SpatialScreen.OnDisappeared(SpatialScreen.Message!);
        }

        await base.OnDisappeared(message);
    }

    /// <inheritdoc/>
    public override async Task OnDisappearing(CombineObservationsMessage message, CancelEventArgs cancelEventArgs)
    {
        if (SpatialScreen is not null)
        {
            await SpatialScreen.OnDisappearing(SpatialScreen.Message!, cancelEventArgs);
            if (cancelEventArgs.Cancel)
            {
                return;
            }
        }

        // If user hides this lightbox, close it properly, ensuring that all traits are update in the target plot, not just the
        // currently selected plot
        await Cancel();
        await base.OnDisappearing(message, cancelEventArgs);
    }

    /// <summary>
    /// For some reason the lost focus event is not triggering for some textboxes.
    /// We will monitor focus once a text box loses focus to try to capture this focus lost event when all other controls have lost focus.
    /// </summary>
    /// <param name="focusLost">The text box that lost focus.</param>
    public void OnLostFocus(CombineObservationViewModel focusLost)
    {
        List<CombineObservationViewModel>? list = CombineObservations?.ToList();
        if (list is null)
        {
            return;
        }

        foreach (CombineObservationViewModel item in list)
        {
            if (item.HasFocus)
            {
                return;
            }
        }

        // The monitor starts only when no field has focus, and only when there is no message or a
        // hide has already been requested.
        if (Message is null || Message.IsHideRequested)
        {
            StartFocusMonitor(focusLost);
        }
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        if (CombineObservations is not null)
        {
            foreach (CombineObservationViewModel vm in CombineObservations)
            {
                vm.Dispose();
            }
        }

        RangeRowInputHelper.Dispose();
        _floatingTenKey.IsVisibleChanged -= OnTenKeyVisibilityChanged;
        SpatialScreen.SelectedPlotChanged -= OnSelectedPlotChanged;
        _templateContext.TemplateChanged -= WhenTemplateChanges;
    }

    /// <summary>
    /// Goes back to previous plot in order in combo combine observations mode.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanGoBack))]
    private async Task Back()
    {
        _preventMoveNext = true;
        // Undoes one Next: the current plot goes back on the to-edit stack and the last edited
        // plot is reselected. The stacks stay balanced, so their counts always add up to the total
        // minus the plot on screen.
        _plotsToEdit!.Push(SpatialScreen.SelectedPlot!);
        await SpatialScreen.SelectPlot(_plotsEdited!.Pop());
        WeakReferenceMessenger.Default.Send(new NotificationMessage<TraitInputValidation>(new TraitInputValidation(), nameof(TraitInputValidation.ResetTraitFocus)));
        HeaderText = string.Format(CultureInfo.CurrentCulture, Resource.CombineObservationsViewModel_GoNext_Observations____0__of__1_, _plotsEdited.Count + 1, _totalPlotsToEdit);
        _preventMoveNext = false;
    }

    private bool CanGoBack() => _plotsEdited?.Count > 0 && SpatialScreen.SelectedPlot is not null;

    private bool CanGoNext() => AutomaticEntryEnabled && _plotsToEdit != null && _plotsToEdit.Count > 0;

    private bool CanSave() => !AutomaticEntryEnabled || _reachedEnd;

    [RelayCommand]
    private Task ConfirmSave()
    {
        return SaveAndClose();
    }

    /// <summary>
    /// Ensures that if the selected plot does not exist, to create it and save it to DB so that subsequent requests can see that it exists
    /// </summary>
    /// <param name="newPlot">The new plot.</param>
    /// <returns></returns>
    private async Task CreatePlotIfDoesNotExist(PlotPosition? newPlot)
    {
        if (newPlot == null)
        {
            return;
        }

        var key = new PlotKey(newPlot);
        Plot? plot = await _storageAccess.CachedStorage.GetPlot(key);
        if (plot == null)
        {
            plot = new Plot(key) { Status = PlotStatus.None };
            await _storageAccess.CachedStorage.SavePlot(plot);
        }
    }

    /// <summary>
    /// Loads map info and resets flags.
    /// </summary>
    /// <returns>A task for async purposes.</returns>
    private async Task InitializeFields()
    {
        CurrentMapInfo = await _storageAccess.Storage.GetMapInfo();
        _reachedEnd = false;
    }

    /// <summary>
    /// Logs quick note data in combine observations to backup log (as a GPS pt).
    /// </summary>
    /// <param name="key">The plot position key for the plot that contains the trait value provided.</param>
    /// <param name="value">The combine observation value.</param>
    private async Task LogQuickNoteToBackupLog(PlotPosition key, string value)
    {
        try
        {
            value ??= string.Empty;

            IList<string>? backup = null;
            if (_storageAccess.MapContext.MapType is MapType.Range)
            {
                // Range maps log the display range and row parsed from the stored RangeRow
                // identifier. Without that identifier only an error is logged and nothing is
                // written to the backup.
                IdentifierData? data = await _storageAccess.CachedStorage.GetIdentifierData(
                    new IdentifierDataKey("RangeRow", new PlotKey(key)));
                if (data is null)
                {
                    Logger.LogError("Four row ID not found in database for {Key}", key);
                }
                else
                {
                    var displayRangeRow = data.Value.ToString();
                    List<string> lowLevelLog =
                        [
                            DateTime.Now.ToShortDateString(),
                            DateTime.Now.ToLongTimeString(),
                            PhysicalToDisplayConverter.GetRangeFromFourRowString(displayRangeRow),
                            PhysicalToDisplayConverter.GetRowFromFourRowString(displayRangeRow),
                            await _identifierContext.GetId2Value(new PlotKey(key)),
                            Resource.CombineObservationsViewModel_LogQuickNoteToBackupLog_Quick_Note,
                            value
                        ];

                    backup = lowLevelLog;
                }
            }
            else
            {
                PlotPosition fieldPosition = _storageAccess.PlotDisplayConverter.CalculateDisplayPosition(key);
                List<string> lowLevelLog =
                    [
                        DateTime.Now.ToString(),
                        fieldPosition.Range.ToString(CultureInfo.InvariantCulture),
                        fieldPosition.Row.ToString(CultureInfo.InvariantCulture),
                        await _identifierContext.GetId2Value(new PlotKey(key)),
                        Resource.CombineObservationsViewModel_LogQuickNoteToBackupLog_Quick_Note,
                        value
                    ];

                backup = lowLevelLog;
            }

            if (backup is not null)
            {
                _backupLog.LogData(backup);
            }
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Failed to log Quick Note ({Value}) to backup log", value);
            // Logged with the note value, then rethrown so the caller's save still sees the
            // failure.
            throw;
        }
    }

    /// <summary>
    /// Move to next trait time in combo combine observations mode.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanGoNext))]
    private async Task Next()
    {
        Logger.LogDebug("Moving to next plot in automatic combine observations");
        _preventMoveNext = true;
        // The plot being left is pushed before the empty check, so it is recorded as edited even
        // when the list is used up and the screen saves and closes.
        _plotsEdited!.Push(SpatialScreen.SelectedPlot!);

        if (_plotsToEdit!.Count == 0)
        {
            Logger.LogWarning("Cannot move next when there are no more plots to edit");
            // This branch is reached only when Next is called directly with nothing left to edit.
            // It falls back to save-and-close; the command's own CanSave guard still applies.
            await SaveAndCloseCommand.ExecuteAsync();
            _preventMoveNext = false;
            return;
        }

        await SpatialScreen.SelectPlot(_plotsToEdit.Pop());
        WeakReferenceMessenger.Default.Send(new NotificationMessage<TraitInputValidation>(new TraitInputValidation(), nameof(TraitInputValidation.ResetTraitFocus)));

        CombineObservationViewModel? observationViewModel = CombineObservations!.FirstOrDefault();
        if (observationViewModel is not null)
        {
            observationViewModel.Editor!.Focus();
            await observationViewModel.GotFocusCommand.ExecuteAsync();
        }

        // The header counts from 1. After two plots are edited the header shows "3 of N", because
        // _plotsEdited holds 2.
        HeaderText = string.Format(CultureInfo.CurrentCulture, Resource.CombineObservationsViewModel_GoNext_Observations____0__of__1_, _plotsEdited.Count + 1, _totalPlotsToEdit);
        _preventMoveNext = false;
    }

    private async Task NotifyChildViewModelPlotChange()
    {
        if (CombineObservations is not null && SpatialScreen.SelectedPlot is not null)
        {
            foreach (CombineObservationViewModel observationViewModel in CombineObservations)
            {
                await observationViewModel.ChangePlot(SpatialScreen.SelectedPlot, true);
            }
        }
    }

    /// <summary>
    /// Whenever a combine observation moves on to the next combine observation, see if we need to programmatically move to the next plot.
    /// </summary>
    /// <param name="sender">The object invoking the event.</param>
    /// <param name="e">Custom event args.</param>
    private async void OnCombineObservationMoveNext(object? sender, AsyncEventArgs e)
    {
        CombineObservationViewModel vm = (CombineObservationViewModel)sender!;
        CombineObservationValue value = new(vm.StringValue, vm.CurrentPosition, vm.Trait);
        // A child can raise move-next twice for the same entry. A repeat with the same value, plot
        // and trait within one second is dropped, so one keystroke cannot advance two plots. For
        // example, a second request 0.4 s after the first is swallowed, but one 1.2 s after it
        // goes through.
        if (value == _lastEventValue && _lastEventValue.Elapsed.TotalSeconds < 1)
        {
            Logger.LogWarning("Swallowing event notification to move next because it was already requested previously {Elapsed:N3} sec ago", _lastEventValue.Elapsed.TotalSeconds);
            return;
        }

        // Recorded only after the duplicate check, so the one-second window is measured from the
        // last accepted request, not from the last swallowed one.
        _lastEventValue = value;

        int index = CombineObservations!.IndexOf(vm);
        // Compares by reference against the last item. A vm that is not in the list gives index -1
        // and is treated as the end.
        if (index >= 0 && CombineObservations[index] != CombineObservations.Last())
        {
            // If the current item is not the last one in the collection move to editory to the next item in the collection
            int nextIndex = index + 1;
            CombineObservationViewModel observationViewModel = CombineObservations[nextIndex];
            observationViewModel.Editor?.Focus();
        }
        else
        {
            Logger.LogDebug("Combine observation reached END: {Trait}({HashCode})", vm.Trait.Name, vm.GetHashCode());
            await e.HandleAsync(async () => await OnReachedEnd(vm));
        }
    }

    /// <summary>
    /// Unsubscribes from and disposes the previous combine observations when the collection is replaced.
    /// </summary>
    /// <param name="oldValue">The previous combine observations.</param>
    /// <param name="newValue">The new combine observations.</param>
    partial void OnCombineObservationsChanging(List<CombineObservationViewModel>? oldValue, List<CombineObservationViewModel>? newValue)
    {
        if (oldValue is not null)
        {
            Logger.LogDebug("Cleaning up previous combine observations");
            foreach (CombineObservationViewModel observationViewModel in oldValue)
            {
                observationViewModel.MoveNext -= OnCombineObservationMoveNext;
                observationViewModel.Dispose();
            }
        }
    }

    /// <summary>
    /// Releases the change plot lock on the combine observation lightbox.
    /// </summary>
    /// <param name="arg">The combine observation lightbox message.</param>
    /// <returns>A task for async purposes.</returns>
    private Task OnLightboxHide(CombineObservationsMessage arg)
    {
        _cycleButtonStateMachine?.ReleaseCycleLock(this);
        return Task.CompletedTask;
    }

    /// <summary>
    /// DO NOT auto save the quick note unless it is empty, check all non empty cases to see if value is same as initial screen open
    /// to not affect default editable tracking behavior.
    /// </summary>
    /// <returns>A task for async purposes.</returns>
    [RelayCommand]
    private Task OnQuickNoteLostFocus()
    {
        // A note that has been emptied is saved (deleted) straight away. A non-empty note waits
        // for a plot change or for Save.
        return string.IsNullOrEmpty(QuickNote) ? SaveQuickNotes(SpatialScreen.SelectedPlot) : Task.CompletedTask;
    }

    /// <summary>
    /// Handles event so that when the last combine observation view model moves next, save plot hopefully.
    /// </summary>
    /// <param name="vm">Combine observation view model.</param>
    /// <returns>A task for async purposes.</returns>
    private async Task OnReachedEnd(CombineObservationViewModel vm)
    {
        // _preventMoveNext is set for the whole of Next and Back. A move-next that arrives while
        // the plot is being swapped is ignored instead of advancing again.
        if (!AutomaticEntryEnabled || _preventMoveNext)
        {
            return;
        }

        if (CanGoNext())
        {
            vm?.WaitForChange();

            // Every child except the last is moved to the next plot ahead of time. The last one is
            // the child that raised the event, and it must keep the current plot until its value
            // has been saved. Peek is used rather than Pop because Next does the actual pop.
            for (int i = 0; i < CombineObservations!.Count - 1; i++)
            {
                await CombineObservations[i].ChangePlot(_plotsToEdit!.Peek(), true);
            }

            CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(new DorneBex.Mvvm.Notification.NotificationMessage<ELBELIA.Alta.Messaging.TraitInputValidation>(new ELBELIA.Alta.Messaging.TraitInputValidation(), nameof(TraitInputValidation.ResetTraitFocus)));

            // For some reason when we run this on low end KF23s it appears that the screen is not updated fast enough, meaning that the observations
            // get saved for the previous plot because of focus race conditions. We could wait for the destory event of the trait data input control
            // but I haven't figured out how to do it yet - it would be nice to raise an event from the control and subscribe to it to trigger the
            // the move next. Introducing this delay for now.
            Logger.LogDebug("Starting sleep on 1st plot of 2 after data entry complete on last combine observation {ViewModel}", vm?.Name);
            // This delay lets the view settle before the plot changes. Without it, slow devices
            // can save the last value against the wrong plot because focus moves first.
            await Task.Delay(250);

            // Now that the observations are mostly done entering, it is time to move to the next plot
            await Next();
        }
        else
        {
            // The save command is guarded by CanSave, and in automatic mode it only passes once
            // this flag is set. Setting it here, at the end of the list, is what permits the
            // automatic close.
            _reachedEnd = true;
            if (CanSave())
            {
                Logger.LogDebug("Starting sleep after inputting last observation {ViewModel}", vm?.Name);
                // Gives the last entered value time to be committed before the save and hide run.
                await Task.Delay(350);
                Logger.LogDebug("Closing combine observation pop-up after artificial delay");

                await SaveAndClose();
            }
            else
            {
                Logger.LogWarning("Could not save combine observations automatically after reaching end");
            }
        }
    }

    /// <summary>
    /// Saves the quick note of the previous plot and loads the quick note and observations of the newly selected plot.
    /// </summary>
    /// <param name="sender">The object invoking the event.</param>
    /// <param name="e">The event args.</param>
    private async void OnSelectedPlotChanged(object? sender, SelectedPlotChangedEventArgs e)
    {
        if (e.NewPlot == e.PreviousPlot)
        {
            // This event is sometimes dispatched with entirely equal old and new plot instances
            return;
        }

        await e.HandleAsync(async () =>
        {
            // The quick note save gate is used to co-ordinate the following:
            // 1. As soon as the combine observation lightbox moves to the next plot, change the plot position of the child combine
            // observations using the data source as the indicator when the child combine observation view has completed updating, to prevent trait
            // jumbling issues.
            // 2. Block the save quick note method from executing and saving until the child combine observations are refreshed with the new plot position
            // 3. Change the quick note to be the back end prior to it we could get into a race condition during data collection
            // Basically this synchronization is to prevent race conditions of property update timing, especially when the observations for the next plot are
            // being loaded and we need to un/subscribe even handlers gracefully with save quick note.
            using IDisposable? quickNoteCoordinationGate = await _quickNoteSaveGate.WaitAsyncAsDisposable();
            // The plot row is created before anything else, so the quick-note lookup and the child
            // loads below find an existing plot.
            await CreatePlotIfDoesNotExist(e.NewPlot);
            // The note in the box still belongs to the previous plot at this point. It must be
            // saved before the new plot's note overwrites QuickNote.
            await SaveQuickNotes(e.PreviousPlot);
            if (e.NewPlot is not null)
            {
                _quickNoteOriginal = await _storageAccess.CachedStorage.GetQuickNote(new PlotKey(e.NewPlot), RepetitiveId.None);
            }
            else
            {
                _quickNoteOriginal = null;
            }

            // The field is assigned on both sides of the setter. Setting _quickNote directly skips
            // the setter's null-collapsing, and the setter then raises the change notification.
            _dispatcher.Invoke(() => _quickNote = QuickNote = _quickNoteOriginal);

            await NotifyChildViewModelPlotChange();
        });
    }

    /// <summary>
    /// Syncs the float ten key visibility with our property bindable in the combine observations screen.
    /// </summary>
    /// <param name="sender">The object invoking the event.</param>
    /// <param name="e">The event args.</param>
    private void OnTenKeyVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        OnPropertyChanged(nameof(IsTenKeyVisible));
    }

    private async Task ResetSelectedPlot()
    {
        bool plotChanged = false;
        // Any child still pointing at an old plot forces a reselect, even when the spatial
        // selection already matches.
        if (CombineObservations is not null && CombineObservations.Any(observation => observation.CurrentPosition != _navigator.CurrentObserverPlot))
        {
            plotChanged = true;
        }

        if (SpatialScreen.SelectedPlot != _navigator.CurrentObserverPlot || plotChanged)
        {
            await SpatialScreen.SelectPlot(_navigator.CurrentObserverPlot);
            await NotifyChildViewModelPlotChange();
        }

        if (SpatialScreen.SelectedPlot is not null)
        {
            // Both the field and the original are loaded first, so the setter below keeps a blank
            // stored note as it is instead of turning it into null.
            _quickNote = _quickNoteOriginal = await _storageAccess.CachedStorage.GetQuickNote(new PlotKey(SpatialScreen.SelectedPlot), RepetitiveId.None);
            QuickNote = _quickNote;
        }
    }

    /// <summary>
    /// Saves all combine observations that have changed and closes the view. Does not save any values in other plots if
    /// <see cref="CombineObservationsViewModel.AutomaticEntryEnabled"/> is true.
    /// </summary>
    /// <returns>
    /// A task for async purposes.
    /// </returns>
    [RelayCommand(CanExecute = nameof(CanSave))]
    private async Task SaveAndClose()
    {
        if (_navigator.NavigationOrder is NavigationOrder.Longitudinal)
        {
            _floatingTenKey.Hide();
        }

        // Throws if the list has not been built yet. Each child saves its own value.
        foreach (CombineObservationViewModel vm in CombineObservations!)
        {
            await vm.Save();
        }

        // Ensure the current plot has had its most up to date quick note saved.
        await SaveQuickNotes(SpatialScreen.SelectedPlot);
        await Hide();
    }

    private async Task SaveQuickNotes(PlotPosition? position)
    {
        // Saves are skipped until the screen has been shown. This keeps the clearing of the field
        // during appearing from deleting a stored note.
        if (_initializing)
        {
            return;
        }

        if (position is not null)
        {
            var key = new PlotKey(position);
            var quickNote = await _storageAccess.CachedStorage.GetQuickNote(key, RepetitiveId.None);
            // The original is reloaded from storage on every save. Comparing against it means
            // unchanged notes are never saved again or logged again.
            _quickNoteOriginal = quickNote;
            if (!string.IsNullOrWhiteSpace(QuickNote) && QuickNote != _quickNoteOriginal)
            {
                await _storageAccess.Storage.DoInTransaction(async _ =>
                {
                    await _storageAccess.Storage.SaveQuickNote(QuickNote, key, RepetitiveId.None).ConfigureAwait(false);
                }).ConfigureAwait(false);

                // Do not use the backend quick note (which also gets saved to the DB with a timestamp), since it is
                // a singleton and does not track if it is changed prior to entering the lightbox.
                await LogQuickNoteToBackupLog(position, QuickNote);
            }
            else if (string.IsNullOrWhiteSpace(QuickNote) && QuickNote != _quickNoteOriginal)
            {
                await _storageAccess.Storage.DoInTransaction(async _ =>
                {
                    await _storageAccess.Storage.DeleteQuickNote(key, RepetitiveId.None).ConfigureAwait(false);
                }).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Sets a gate to prevent other actions from occurring related data collection time, and loads the
    /// traits for the selected time period.
    /// </summary>
    /// <param name="collectionTime">The trait collection time.</param>
    /// <returns>A task for async purposes.</returns>
    private async Task SetupCurrentTemplate(TraitCollectionTime collectionTime)
    {
        var newList = new List<CombineObservationViewModel>();
        foreach (var trait in _templateContext.CustomTraits)
        {
            // These trait names are never shown here, whatever the collection time.
            if (trait.Name is "Weight" or "TestWeight" or "Moisture")
            {
                continue;
            }

            if (trait.Hidden)
            {
                continue;
            }

            var observationViewModel = collectionTime switch
            {
                TraitCollectionTime.PrePlot when !trait.CollectPostPlot => await CreateSubViewModel(trait),
                TraitCollectionTime.PostPlot when trait.CollectPostPlot => await CreateSubViewModel(trait),
                TraitCollectionTime.None => await CreateSubViewModel(trait),
                TraitCollectionTime.PrePlot or TraitCollectionTime.PostPlot => null,
                _ => throw new ArgumentOutOfRangeException(nameof(collectionTime))
            };

            if (observationViewModel is not null)
            {
                Logger.LogDebug("Subscribing to {Trait}({HashCode}) move next event", observationViewModel.Trait.Name, observationViewModel.GetHashCode());
                newList.Add(observationViewModel);
                // Removed before adding, so a view model is never subscribed twice.
                observationViewModel.MoveNext -= OnCombineObservationMoveNext;
                observationViewModel.MoveNext += OnCombineObservationMoveNext;
            }
        }

        // Assigning this triggers OnCombineObservationsChanging, which unsubscribes and disposes
        // the previous list.
        CombineObservations = newList;
    }

    /// <summary>
    /// Starts a monitoring thread to continuously monitor focus if all other controls in the combine list have lost focus.
    /// </summary>
    /// <param name="focusLost">The focus that just lost forcus.</param>
    private void StartFocusMonitor(CombineObservationViewModel focusLost)
    {
        Task.Run(async () =>
        {
            var stopwatch = Stopwatch.StartNew();
            // Runs off the UI thread for up to 60 s, polling every 100 ms, and stops once any
            // field has focus or a hide is requested. Focus checks and changes are marshalled to
            // the dispatcher.
            while (!CombineObservations!.Any(item => item.HasFocus) && stopwatch.ElapsedMilliseconds < 60000)
            {
                if (Message is null || Message.IsHideRequested)
                {
                    break;
                }

                await Task.Delay(100);
                _dispatcher.BeginInvoke(() =>
                {
                    // Focus is not pulled back while the mouse is down, or while a combo box is
                    // open.
                    if (Mouse.LeftButton == MouseButtonState.Pressed)
                    {
                        return; // allow focus change because user is pressing with mouse
                    }

                    if (Keyboard.FocusedElement is not TextBoxBase)
                    {
                        if (Keyboard.FocusedElement is System.Windows.Controls.ComboBox or ComboBoxItem)
                        {
                            return;
                        }

                        // A scroll viewer may keep focus for the first 750 ms; after that, focus
                        // is pulled back.
                        if (Keyboard.FocusedElement is ScrollViewer && stopwatch.ElapsedMilliseconds < 750)
                        {
                            return;
                        }

                        focusLost.Focus();
                    }
                });
            }
        }).SafeFireAndForget();

    }

    /// <summary>
    /// Toggles whether the ten key should show on this lightbox view.
    /// </summary>
    [RelayCommand]
    private void ToggleTenKey()
    {
        if (IsTenKeyVisible)
        {
            _floatingTenKey.Hide();
        }
        else
        {
            _floatingTenKey.Show();
        }
    }

    /// <summary>
    /// Updates the view grid length if there are traits to combine and assigns focus to the first trait.
    /// </summary>
    /// <returns>Async task.</returns>
    private async Task UpdateTraitsView()
    {
        await SetupCurrentTemplate(_collectionTime);
        if (CombineObservations?.Count is 0 or null)
        {
            CombineObservationGridLength = new GridLength(0, GridUnitType.Auto);
        }
        else
        {
            CombineObservationGridLength = new GridLength(1, GridUnitType.Star);
            // Gives focus to the first trait so entry can start without a tap. An empty list
            // instead collapses the grid to Auto.
            await CombineObservations.First().GotFocusCommand.ExecuteAsync();
        }
    }

    /// <summary>
    /// Sets <see cref="CombineObservations"/> to a new list of <see cref="CombineObservationViewModel"/> entries
    /// </summary>
    /// <param name="msg">Custom combine observation message.</param>
    /// <returns>A task for async purposes.</returns>
    private async Task UpdateViewTemplate(CombineObservationsMessage msg)
    {
        // Clearing the list first disposes the old children before new ones are built for the new
        // plot.
        CombineObservations = null;

        HeaderText = Resource.CombineObservationsViewModel_OnLightboxLoad_Observations;
        await InitializeFields();

        // The cycle lock is released by OnLightboxHide, which is registered through AfterHidden in
        // OnAppeared. Each placement is paired with that release.
        if (_cycleButtonStateMachine is not null && msg.IsHideRequested is false)
        {
            _cycleButtonStateMachine.PlaceCycleLock(this);
        }

        IList<PlotPosition>? plots = msg.PlotsToEdit;
        if (plots is not null)
        {
            List<PlotPosition> plotList = new(plots);
            AutomaticEntryEnabled = true;
            _floatingTenKey.Show();

            // Reverse the list to make into a FIFO queue
            plotList.Reverse();

            _plotsToEdit = new Stack<PlotPosition>(plotList);
            // Counted before the first pop, so the total includes the plot shown first.
            _totalPlotsToEdit = plotList.Count;
            _plotsEdited = new Stack<PlotPosition>();

            HeaderText = string.Format(CultureInfo.CurrentCulture, Resource.CombineObservationsViewModel_GoNext_Observations____0__of__1_, 1, _totalPlotsToEdit);

            // We need to pop the first observation and save it to the stack in order to guarantee that we save the last observation. If we return to
            // the last observation because all observations were completed then we do not need to save it back to the database.
            if (_plotsToEdit.Count > 0)
            {
                // The first plot is taken off the stack and displayed. Because it is not on either
                // stack, it is saved by SaveAndClose and never by Next.
                await SpatialScreen.SelectPlot(_plotsToEdit.Pop());
                await CreatePlotIfDoesNotExist(SpatialScreen.SelectedPlot);
            }

            // An empty plots list ends up here: nothing could be selected, so the screen is
            // cancelled instead of opened.
            if (SpatialScreen.SelectedPlot is null)
            {
                Logger.LogWarning("Combine observation screen could not determine first plot from provided plots to edit list");
                await Cancel();
                return;
            }
        }
        else
        {
            AutomaticEntryEnabled = false;
            await SpatialScreen.SelectPlot(_navigator.CurrentObserverPlot);
        }

        await UpdateTraitsView();

        if (SpatialScreen.SelectedPlot != null)
        {
            var quickNote = await _storageAccess.CachedStorage.GetQuickNote(new PlotKey(SpatialScreen.SelectedPlot), RepetitiveId.None);
            _dispatcher.Invoke(() => _quickNote = QuickNote = quickNote);
        }
    }

    /// <summary>
    /// Creates a new sub view model for a combine observation entry.
    /// </summary>
    /// <param name="trait">The trait.</param>
    /// <returns>An awaitable task of the sub view model.</returns>
    private Task<CombineObservationViewModel?> CreateSubViewModel(Trait trait)
    {
        return CombineObservationViewModel.Create(
            trait,
            _storageAccess,
            _navigator,
            _noteTakingNavigator,
            _identifierContext,
            _templateContext,
            _floatingTenKey,
            _backupLog,
            SpatialScreen.SelectedPlot,
            this,
            _loggerFactory);
    }

    /// <summary>
    /// Sets the loaded state so we can watch for attribute updates. For some reason change attribute events get triggered after unloaded is triggered, meaning that
    /// we would not be able to monitor events unless we had a loaded/unloaded event for the spatial window.
    /// </summary>
    [RelayCommand]
    private void ViewLoaded()
    {
        if (SpatialScreen.Attributes.Any(attribute => attribute.Attribute.Equals(_identifierContext.Id1)))
        {
            SpatialScreen.SelectedPlotChanged -= OnSelectedPlotChanged;
            SpatialScreen.SelectedPlotChanged += OnSelectedPlotChanged;
        }
    }

    /// <summary>
    /// Sets the loaded state so we can stop watching for attribute updates.
    /// </summary>
    [RelayCommand]
    private void ViewUnloaded()
    {
        if (SpatialScreen is not null)
        {
            SpatialScreen.SelectedPlotChanged -= OnSelectedPlotChanged;
        }
    }

    /// <summary>
    /// Occurs after the template has been changed. This should typically only happen before the user is on the data collection screen.
    /// </summary>
    /// <param name="sender">The object invoking the event.</param>
    /// <param name="e">The event.</param>
    private async void WhenTemplateChanges(object? sender, TemplateChangedEventArgs e)
    {
        await e.HandleAsync(async () =>
        {
            await UpdateTraitsView();
        });
    }

    /// <summary>
    /// Snapshot of one move-next request, used to drop repeats. Equality covers value, position and
    /// trait only, never the time stamp, so two requests with the same input are equal however far
    /// apart they were made; the caller checks the age separately through Elapsed.
    /// </summary>
    private struct CombineObservationValue : IEquatable<CombineObservationValue>
    {
        public CombineObservationValue(string? value, PlotPosition? position, Trait? trait)
        {
            Value = value;
            Position = position;
            Trait = trait;
            TimeStamp = DateTime.Now;
        }

        /// <summary>
        /// Gets the time event was created.
        /// </summary>
        private DateTime TimeStamp { get; }

        /// <summary>
        /// Gets the value of the observation value.
        /// </summary>
        private string? Value { get; }

        /// <summary>
        /// Gets the value of the plot.
        /// </summary>
        private PlotPosition? Position { get; }

        /// <summary>
        /// Gets the trait.
        /// </summary>
        private Trait? Trait { get; }

        /// <summary>
        /// Gets the timespan this event occurred ago.
        /// </summary>
        public TimeSpan Elapsed => DateTime.Now - TimeStamp;

        public static bool operator ==(CombineObservationValue left, CombineObservationValue right) => left.Equals(right);

        public static bool operator !=(CombineObservationValue left, CombineObservationValue right) => !left.Equals(right);

        public bool Equals(CombineObservationValue other)
        {
            // Position and Trait are compared with object.Equals, so this is only as reliable as
            // those types' own equality.
            return Value == other.Value && Equals(Position, other.Position) && Equals(Trait, other.Trait);
        }

        public override bool Equals(object? obj)
        {
            return obj is CombineObservationValue other && Equals(other);
        }

        public override int GetHashCode()
        {
            int hashCode = Value != null ? Value.GetHashCode() : 0;
            // The multiplier 397 mixes the fields, so equal values in different fields do not
            // cancel each other out.
            hashCode = (hashCode * 397) ^ (Position != null ? Position.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (Trait != null ? Trait.GetHashCode() : 0);
            return hashCode;
        }
    }
}
