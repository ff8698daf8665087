/*
 * Keeps a single cycle/start button state in step with the active plot collector and the countdown
 * settings. Collector events, settings changes and cycle locks update flags such as cycling, plot
 * started, queued click and counting down, and each path ends in GoToBestButtonState, which maps
 * those flags to ButtonState. ClickButton first lets PreviewClick handlers take the click, then
 * either starts collection or requests a cycle, which runs at once or after a timed countdown on a
 * background task. When the active collector changes, handlers move from the old collector to the
 * new one and the local flags are reset. The change hooks at the end keep ShowCycleBtn and
 * ShowCountdownBtn opposite to each other.
 */
using System.Diagnostics;
using System.Windows.Input;
using AsyncAwaitBestPractices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Properties;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using DorneBex.Core;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels;

[Injectable(InjectAs.Transient)]
public partial class CycleButtonStateMachine : ViewModelBase, ICycleButtonStateMachine
{
    private readonly INavigator _navigator;
    private readonly IPluginAccessor _pluginAccessor;
    private readonly ISettings _settings;

    #region Backing Fields
    /// <summary>
    /// Set by UpdateSettings from the collector's CycleQueuingMode. When false, clicks are refused
    /// while both a cycle and a plot are in progress, and a running cycle shows as Queued rather
    /// than InCycle.
    /// </summary>
    [ObservableProperty]
    private bool _allowClickInCycle;

    /// <summary>
    /// Written only by GoToBestButtonState; each change requeries ClickButtonCommand through
    /// OnButtonStateChanged, because CanClickButton reads it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(VisualState))]
    private CycleButtonState _buttonState;

    /// <summary>
    /// Set by CancelCountdown and polled by the countdown loop, which copies it into a local cancel
    /// flag and clears it.
    /// </summary>
    private bool _cancelCountdown;

    [ObservableProperty]
    private bool _clickQueued;

    /// <summary>
    /// Null until the first click after Start is hidden. Afterwards it measures the time since the
    /// last accepted click so that rapid repeats can be dropped.
    /// </summary>
    private Stopwatch? _clickStopwatch;

    [ObservableProperty]
    private string _countdownTime = null!;

    /// <summary>
    /// Countdown length in milliseconds, capped at 60000; a 90 second setting gives 60000.
    /// </summary>
    private int _countdownTimeMilliseconds;

    [ObservableProperty]
    private bool _isCountdownMode;

    [ObservableProperty]
    private bool _isCountingDown;

    /// <summary>
    /// Local fallback that the IsCycling getter ORs with the collector's own flag.
    /// </summary>
    private bool _isCycling;

    [ObservableProperty]
    private bool _isGoVisible;

    /// <summary>
    /// Local fallback that the IsPlotStarted getter ORs with the collector's PlotInProgress flag.
    /// </summary>
    private bool _isPlotStarted;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsVisible))]
    private bool _isStartVisible = true;

    private bool _isVisible = true;

    private IPlotCollector? _plotCollector;

    [ObservableProperty]
    private bool _preventCycle;

    [ObservableProperty]
    private bool _showCountdownBtn;

    [ObservableProperty]
    private bool _showCycleBtn;

    [ObservableProperty]
    private string _subText = null!;

    /// <summary>
    /// When non-null, replaces ButtonState in VisualState only; the command logic keeps reading
    /// ButtonState.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(VisualState))]
    private CycleButtonState? _visualStateOverride;
    #endregion

    /// <summary>
    /// Maps each locker object to whether it currently blocks cycling. Released lockers stay in the
    /// map with false until ClearAllCycleLocks. It is accessed under a lock on itself.
    /// </summary>
    private readonly Dictionary<object, bool> _preventers = [];

    [ObservableProperty]
    private CountdownDisplay _countdownDisplay;

    public CycleButtonStateMachine(
        IPluginAccessor pluginAccessor,
        INavigator navigator,
        ISettings settings,
        ILogger<CycleButtonStateMachine> logger)
        : base(logger)
    {
        _pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));
        _navigator = navigator ?? throw new ArgumentNullException(nameof(navigator));
        _settings = settings ?? throw new ArgumentNullException(nameof(settings));

        // Handlers are subscribed and the collector is hooked before Refresh, because
        // UpdateSettings reads _plotCollector to decide IsStartVisible and AllowClickInCycle.
        _settings.CountdownCycleDataChanged += OnSettingsChanged;
        HookActiveCollector();
        _pluginAccessor.Plugins.PlotCollectors.ActiveCollectorChanged += WhenCollectorChanges;

        Refresh();
    }

    #region Public Properties
    public bool DisableCycleQueue { get; set; }

    public event EventHandler<AsyncEventArgs>? StartButtonClicked;

    public event EventHandler<AsyncEventArgs>? OnCycleButtonClicked;

    public event EventHandler<AsyncEventArgs>? AbortRequested;

    public CountdownCycleData CurrentSettings { get; private set; } = null!;

    public bool IsVisible
    {
        // True only when visible locally, a collector is active, and either Start is shown or the
        // collector allows manual cycles. _plotCollector is not observable, so HookActiveCollector
        // raises this change by hand.
        get => _isVisible && _plotCollector is not null && (IsStartVisible || _plotCollector.IsManualCycleAllowed);
        set => SetProperty(ref _isVisible, value);
    }

    public bool IsCycling
    {
        get => _plotCollector?.IsCycling == true || _isCycling;
        private set => SetProperty(ref _isCycling, value);
    }

    public bool IsPlotStarted
    {
        get => _plotCollector?.IsPlotInProgress == true || _isPlotStarted;
        private set => SetProperty(ref _isPlotStarted, value);
    }

    /// <summary>
    /// What the view shows: the override when one is set, otherwise the computed ButtonState.
    /// </summary>
    public CycleButtonState VisualState => VisualStateOverride ?? ButtonState;

    ICommand ICycleButtonStateMachine.ShowCountdownCycleSetupCommand => ShowCountdownCycleSetupCommand;

    ICommand ICycleButtonStateMachine.ClickButtonCommand => ClickButtonCommand;
    #endregion

    /// <summary>
    /// Debug deadlock so we can tell what is preventing cycling.
    /// </summary>
    public void PlaceCycleLock(object locker)
    {
        lock (_preventers)
        {
            // TryAdd fails when the locker is already present, and its flag is then overwritten
            // with true, so locking twice is the same as locking once.
            if (!_preventers.TryAdd(locker, true))
            {
                _preventers[locker] = true;
            }

            // Recomputed inside the lock so that PreventCycle matches the map as it stands after
            // this change; the button state is recomputed outside the lock.
            UpdatePreventCycle();
        }

        GoToBestButtonState();
    }

    public event EventHandler<AsyncHandledEventArgs>? PreviewClick;

    /// <summary>
    /// Debug deadlock so we can tell what is preventing cycling.
    /// </summary>
    public void ReleaseCycleLock(object locker)
    {
        lock (_preventers)
        {
            // Marks the locker as not blocking instead of removing it; cycling stays blocked while
            // any other locker is still true.
            if (!_preventers.TryAdd(locker, false))
            {
                _preventers[locker] = false;
            }

            UpdatePreventCycle();
        }

        GoToBestButtonState();
    }

    public void CancelCountdown()
        => _cancelCountdown = true;

    public void ClearAllCycleLocks()
    {
        lock (_preventers)
        {
            // Unlike place and release, this does not recompute ButtonState, which keeps its value
            // until the next GoToBestButtonState call.
            _preventers.Clear();
            UpdatePreventCycle();
        }
    }

    /// <summary>
    /// Occurs when the cycle start button is clicked.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanClickButton))]
    public async Task ClickButton()
    {
        var handlerArgs = new AsyncHandledEventArgs();
        // A PreviewClick handler can set Handled to take over the click completely; nothing below
        // then runs.
        await PreviewClick.InvokeAsync(this, handlerArgs).ConfigureAwait(false);

        if (handlerArgs.Handled)
        {
            Logger.LogInformation("Cycle button click was handled externally");
            return;
        }

        // Repeated clicks are filtered only once Start is hidden. With clicks at 0, 300 and 600
        // ms, the 300 ms click is dropped (under 525) and the 600 ms click is accepted and
        // restarts the stopwatch.
        if (!IsStartVisible)
        {
            if (_clickStopwatch is null)
            {
                _clickStopwatch = Stopwatch.StartNew();
                _cancelCountdown = false;
                Logger.LogDebug("On Cycle Request timer Started.");
            }
            else
            {
                if (_clickStopwatch.ElapsedMilliseconds < 525)
                {
                    Logger.LogDebug("On cycle request ignored. Cycle request came faster than 500ms.");
                    return;
                }

                _clickStopwatch.Restart();
            }
        }

        // In PromptToAbort mode, a click during a cycle raises AbortRequested instead of starting
        // or queueing a cycle.
        if (IsCycling && _plotCollector?.CycleQueuingMode == CycleQueuingMode.PromptToAbort)
        {
            Logger.LogInformation("Abort requested through cycle button click.");
            await AbortRequested.InvokeAsync(this).ConfigureAwait(false);
            return;
        }

        if (IsStartVisible)
        {
            await StartCollection().ConfigureAwait(false);
        }
        else
        {
            await RequestCycle().ConfigureAwait(false);
        }

        GoToBestButtonState();
    }

    /// <summary>
    /// Occurs when cycle is requested programmatically.
    /// </summary>
    public async void OnCycleRequested(object? sender, EventArgs e)
    {
        // This is an async void event handler, so an escaping exception would be raised on the
        // synchronization context; it is caught and logged here instead.
        try
        {
            await RequestCycle().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Request cycle failed when called from a cycle request via the GrainGage");
        }
    }

    public void Refresh()
    {
        // Takes a fresh snapshot of the countdown settings, then reapplies every derived flag and
        // the button state.
        CurrentSettings = _settings.CountdownCycleData;

        UpdateSettings();
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        // Handlers on the current collector and all cycle locks are cleared before the event
        // subscriptions from the constructor are removed.
        UnhookCurrentCollector();
        ClearAllCycleLocks();

        _pluginAccessor.Plugins.PlotCollectors.ActiveCollectorChanged -= WhenCollectorChanges;
        _settings.CountdownCycleDataChanged -= OnSettingsChanged;
    }

    private bool CancelCycleRequestBasedOnNavigation()
    {
        // Returns true (cancel) when the navigator has no current plot or collector piece.
        // Otherwise it cancels only in countdown mode when fewer next positions remain than there
        // are collectors; for example, 4 collectors with 2 positions left gives true.
        if (_navigator is null || _navigator.CurrentObserverPlot is null || _navigator.CurrentCollectorPiece is null)
        {
            return true;
        }

        var plotPositions = _navigator?.GetNextList(_navigator.CurrentObserverPlot, _navigator.CurrentCollectorPiece.NumberOfCollecters);
        return (plotPositions is null || plotPositions.Count < _navigator?.CurrentCollectorPiece.NumberOfCollecters)
            && IsCountdownMode;
    }

#pragma warning disable SA1202 // Elements should be ordered by access
    private bool CanClickButton()
    {
        // Checks run in order: a locked button, a running countdown, a cycle with a plot in
        // progress when in-cycle clicks are not allowed, and finally an already queued click.
        if (ButtonState == CycleButtonState.Locked)
        {
            return false;
        }

        if (IsCountingDown)
        {
            return false;
        }

        if (IsCycling && IsPlotStarted && !AllowClickInCycle)
        {
            return false;
        }

        return !ClickQueued;
    }

    private bool CanShowCountdownCycleSetup()
        => !IsCountingDown;

    /// <summary>
    /// Priority order, first match wins: locks, Start, diagnostics, collection disabled or no
    /// manual cycle, Go, countdown, queued click, countdown just ended, cycling, plot started, then
    /// Ready.
    /// </summary>
    private void GoToBestButtonState()
    {
        if (PreventCycle)
        {
            ButtonState = CycleButtonState.Locked;
            return;
        }

        if (IsStartVisible)
        {
            ButtonState = CycleButtonState.Start;
            return;
        }

        if (_plotCollector?.IsDiagnosticsEnabled == true)
        {
            ButtonState = CycleButtonState.Locked;
            return;
        }

        // Start is already known to be hidden here. A missing collector also lands here, because
        // the null-conditional comparisons are then not true.
        if (IsStartVisible == false && (_plotCollector?.CollectionEnabled != true || _plotCollector?.IsManualCycleAllowed != true))
        {
            ButtonState = CycleButtonState.Locked;
            return;
        }

        if (IsGoVisible)
        {
            // Go is shown unless a click is already queued, in which case Queued wins.
            ButtonState = ClickQueued ? CycleButtonState.Queued : ButtonState != CycleButtonState.Go ? CycleButtonState.Go : ButtonState;
            return;
        }

        if (IsCountingDown)
        {
            ButtonState = CycleButtonState.Countdown;
            return;
        }

        if (ClickQueued)
        {
            ButtonState = CycleButtonState.Queued;
            return;
        }

        // Reached right after a countdown ends while the old state is still Countdown; the button
        // shows Queued until a collector event recomputes it.
        if (!IsCountingDown && ButtonState == CycleButtonState.Countdown)
        {
            ButtonState = CycleButtonState.Queued;
            return;
        }

        if (IsCycling)
        {
            // InCycle, which allows clicks, is shown only when in-cycle clicks are allowed and the
            // mode is not PromptToAbort; otherwise the button shows Queued.
            ButtonState = !AllowClickInCycle || _plotCollector?.CycleQueuingMode == CycleQueuingMode.PromptToAbort
                ? CycleButtonState.Queued
                : CycleButtonState.InCycle;
            return;
        }

        if (IsPlotStarted)
        {
            ButtonState = CycleButtonState.InCycle;
            return;
        }

        ButtonState = CycleButtonState.Ready;
    }

    private void HookActiveCollector()
    {
        // Local flags are reset before the new collector is read, so state from the previous
        // collector does not carry over. Setting IsStartVisible and IsGoVisible also runs their
        // change hooks.
        IsCycling = false;
        IsGoVisible = false;
        IsStartVisible = true;
        IsPlotStarted = false;
        _plotCollector = _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface;
        if (_plotCollector is not null)
        {
            _plotCollector.CycleStarted += OnCycleStarted;
            _plotCollector.CycleCompleted += OnCycleCompleted;
            _plotCollector.PlotStarted += OnPlotStarted;
            _plotCollector.PlotCompleted += OnPlotCompleted;
            _plotCollector.CollectionModeChanged += OnCollectionModeChanged;
            // Both mode and enabled changes go to Refresh, which recomputes IsStartVisible and
            // AllowClickInCycle.
            _plotCollector.CollectionEnabledChanged += OnCollectionModeChanged;
            _plotCollector.CycleRequested += OnCycleRequested;
        }

        OnPropertyChanged(nameof(IsVisible));
        GoToBestButtonState();
    }

    private void OnCollectionModeChanged(object? sender, EventArgs e)
        => Refresh();

    private void OnCycleCompleted(object? sender, CollectionEventArgs e)
    {
        Logger.LogDebug("CycleButton OnCycleCompleted, PlotCollector.IsCycling:{IsCycling}", _plotCollector!.IsCycling);
        IsCycling = false;
        SubText = null!;

        GoToBestButtonState();
    }

    private void OnCycleStarted(object? sender, CollectionEventArgs e)
    {
        Logger.LogDebug("Cycle button received cycle started");
        IsCycling = true;

        Logger.LogDebug("IsGoVisible: {IsGoVisible} e.CanProceed: {CanProceed}", IsGoVisible, e.CanProceed);
        // A queued click is discarded when the collector flushes the cycle while on observer 1.
        if (e.FlushCycle && ClickQueued && _plotCollector!.CurrentObserver == 1)
        {
            Logger.LogDebug("Resetting ClickQueued in OnCycleStarted.");
            ClickQueued = false;
        }

        Logger.LogDebug("IsGoVisible = {CanProceed} && {NotClickQueued}", e.CanProceed, !ClickQueued);
        // Go is offered only when the collector says the cycle can proceed and no click is
        // waiting.
        IsGoVisible = e.CanProceed && !ClickQueued;
        SubText = ClickQueued ? Resource.CycleButtonStateMachine_OnCycleStarted_Cycle_Queued : Resource.CycleButtonStateMachine_OnCycleStarted_Cycling;

        if (!IsCountingDown)
        {
            ShowCycleBtn = true;
        }

        GoToBestButtonState();
    }

    private void OnPlotCompleted(object? sender, CollectionEventArgs e)
    {
        Logger.LogDebug("Plot completed");

        if (_plotCollector is not null)
        {
            // The queued click is cleared only for single-observer collectors or for observers
            // after the first; with 2 observers, completing observer 1 keeps it.
            if (_plotCollector.TotalObservers == 1 || e.Observer > 1)
            {
                Logger.LogDebug("Resetting ClickQueued in OnPlotCompleted");
                ShowCountdownBtn = IsCountdownMode || IsCountingDown;
                ClickQueued = false;
                IsPlotStarted = false;
            }
        }

        if (!IsCountingDown)
        {
            // The countdown display goes back to the configured seconds unless a countdown is
            // still running.
            CountdownTime = CurrentSettings.CountdownTime.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        IsCycling = false;
        IsGoVisible = false;
        GoToBestButtonState();
    }

    private void OnPlotStarted(object? sender, CollectionEventArgs e)
    {
        IsPlotStarted = true;
        GoToBestButtonState();
    }

    private void OnSettingsChanged(object? sender, EventArgs cancelEventArgs)
        => Refresh();

    private async Task RequestCycle()
    {
        // Requests are ignored while a countdown runs or a click is already queued.
        if (IsCountingDown || ClickQueued)
        {
            return;
        }

        // If the collector is busy, the request is recorded as queued and Go is hidden before the
        // collector is asked.
        if (IsCycling || IsPlotStarted)
        {
            IsGoVisible = false;
            ClickQueued = true;
        }

        // In sequential mode, when navigation says to cancel and the collector is busy, the queue
        // mark is undone and nothing is sent. An idle collector still gets the request.
        if (_plotCollector!.CollectionMode == CollectionMode.Sequential && CancelCycleRequestBasedOnNavigation())
        {
            if (IsCycling || IsPlotStarted)
            {
                Logger.LogInformation("Ignoring cycle button clicked, DisableCycleQueue and (isCycling or IsPlotStated).");

                if (ClickQueued)
                {
                    ClickQueued = false;
                }

                return;
            }
        }

        // A countdown is used only when both the settings and the collector support it; in either
        // branch, OnCycleButtonClicked is raised afterwards.
        if (IsCountdownMode && _plotCollector.SupportsCountdown)
        {
            Logger.LogInformation("Countdown started");
            StartCountdown();
        }
        else
        {
            Logger.LogInformation("Cycle button clicked. Performing cycle.");
            PerformCycle();
        }

        if (OnCycleButtonClicked is not null)
        {
            Logger.LogInformation("Calling OnCycleButtonClicked.");
            await OnCycleButtonClicked.InvokeAsync(this);
        }
    }

    /// <summary>
    /// Start enables collection on the active collector; its CollectionEnabledChanged then hides
    /// Start through Refresh.
    /// </summary>
    private async Task StartCollection()
    {
        if (_plotCollector is null)
        {
            return;
        }

        Logger.LogInformation("Start clicked. Enabling collection.");
        await _plotCollector.StartCollection().ConfigureAwait(false);
        await StartButtonClicked.InvokeAsync(this).ConfigureAwait(false);
    }

    private void PerformCycle()
        => _plotCollector!.Cycle();

    [RelayCommand(CanExecute = nameof(CanShowCountdownCycleSetup))]
    private Task ShowCountdownCycleSetup()
    {
        // Repeats the CanExecute guard for callers that invoke the method directly.
        if (IsCountingDown)
        {
            return Task.CompletedTask;
        }

        // The button state is recomputed both when the setup message opens and when it closes.
        return new CountdownCycleSetupMessage()
            .AfterShown(_ => GoToBestButtonState())
            .AfterHidden(_ => GoToBestButtonState())
            .Show();
    }

    private void StartCountdown()
    {
        // The synchronous part sets IsCountingDown, which moves the button to Countdown and
        // disables the setup command before the background loop starts.
        _cancelCountdown = false;
        var wasCanceled = false;

        CountdownTime = CurrentSettings.CountdownTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
        ShowCountdownBtn = true;
        IsCountingDown = true;

        GoToBestButtonState();

        _countdownTimeMilliseconds = Math.Min(CurrentSettings.CountdownTime * 1000, 60000);

        var stopWatch = Stopwatch.StartNew();

        Task.Run(async () =>
        {
            // The display shows "!" until NotifyCountdownTimerStarted returns and the loop writes
            // the first remaining time.
            CountdownTime = "!";
            await _plotCollector!.NotifyCountdownTimerStarted();

            while (stopWatch.ElapsedMilliseconds < _countdownTimeMilliseconds && stopWatch.IsRunning && !wasCanceled)
            {
                // Remaining seconds are rounded with the "0" format. For a 5 s countdown, 1230 ms
                // elapsed leaves 3.77 s, which shows as "4". The value refreshes about every 50
                // ms.
                CountdownTime = ((_countdownTimeMilliseconds - stopWatch.ElapsedMilliseconds) / 1000.0)
                    .ToString("0", System.Globalization.CultureInfo.CurrentCulture);
                await Task.Delay(50);

                if (_cancelCountdown)
                {
                    wasCanceled = true;
                    _cancelCountdown = false;
                }
            }

            // A cancelled countdown restores the configured seconds; a finished one shows "0".
            CountdownTime = wasCanceled ? CurrentSettings.CountdownTime.ToString(System.Globalization.CultureInfo.InvariantCulture) : "0";
            IsCountingDown = false;

            SubText = ClickQueued ? Resource.CycleButtonStateMachine_StartCountdown_Cycle_Requested : ELBELIA.Devices.Properties.Resource.Cycling;

            GoToBestButtonState();

            // The collector is told that the countdown expired only when it finished without being
            // cancelled and collection is still enabled.
            if (_plotCollector.CollectionEnabled && !wasCanceled)
            {
                await _plotCollector.NotifyCountdownTimerExpired();
            }
        }).SafeFireAndForget(ex =>
        {
            // Exceptions from the background task are logged here rather than thrown to the
            // caller.
            Logger.LogError(ex, "Cycle failed to complete when executed by cycle button");
        });
    }

    private void UnhookCurrentCollector()
    {
        if (_plotCollector is null)
        {
            return;
        }

        // Mirrors the subscriptions in HookActiveCollector. _plotCollector is left set and is
        // replaced by the next hook.
        _plotCollector.CycleStarted -= OnCycleStarted;
        _plotCollector.CycleCompleted -= OnCycleCompleted;
        _plotCollector.PlotStarted -= OnPlotStarted;
        _plotCollector.PlotCompleted -= OnPlotCompleted;
        _plotCollector.CollectionModeChanged -= OnCollectionModeChanged;
        _plotCollector.CollectionEnabledChanged -= OnCollectionModeChanged;
        _plotCollector.CycleRequested -= OnCycleRequested;
    }

    private void UpdatePreventCycle()
        => PreventCycle = _preventers?.Count != 0 && _preventers!.Values.Any(preventCycle => preventCycle);

    private void UpdateSettings()
    {
        IsCountdownMode = CurrentSettings.InCountdownMode;
        CountdownDisplay = CurrentSettings.CountdownDisplay;

        if (_plotCollector is not null)
        {
            IsCycling = _plotCollector.IsCycling;
        }

        // Start is shown whenever there is no collector or collection is disabled, and hidden once
        // collection is enabled.
        if (_plotCollector?.CollectionEnabled != true)
        {
            IsStartVisible = true;
        }
        else if (_plotCollector.CollectionEnabled && IsStartVisible)
        {
            IsStartVisible = false;
        }

        if (!IsStartVisible)
        {
            ShowCountdownBtn = IsCountdownMode || IsCountingDown;
        }

        if (!IsCountingDown)
        {
            CountdownTime = CurrentSettings.CountdownTime.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        // ManualRequest allows in-cycle clicks only in manual mode, in countdown mode or with more
        // than one observer. PromptToAbort and Automatically always allow them. A missing
        // collector or AbortOnModeChange never does, and an undefined value throws.
        AllowClickInCycle = _plotCollector?.CycleQueuingMode switch
        {
                null => false,
                CycleQueuingMode.ManualRequest => _plotCollector.CollectionMode == CollectionMode.Manual || IsCountdownMode || _plotCollector.TotalObservers > 1,
                CycleQueuingMode.PromptToAbort => true,
                CycleQueuingMode.AbortOnModeChange => false,
                CycleQueuingMode.Automatically => true,
                _ => throw new InvalidOperationException("CycleQueuingMode is invalid"),
        };

        GoToBestButtonState();
    }

    private void WhenCollectorChanges(object? sender, EventArgs e)
    {
        // The old collector must be unhooked before HookActiveCollector replaces _plotCollector;
        // otherwise its handlers could not be removed.
        UnhookCurrentCollector();
        HookActiveCollector();
    }

    partial void OnButtonStateChanged(CycleButtonState oldValue, CycleButtonState newValue)
    {
        Logger.LogDebug("Cycle Button state changed from {FromState} to {ToState}", oldValue, newValue);
        ClickButtonCommand.InvalidateCanExecute();
    }

    partial void OnIsCountingDownChanged(bool value)
        => ShowCountdownCycleSetupCommand.InvalidateCanExecute();

    /// <summary>
    /// Any change of Go visibility, including the ones made inside collector handlers, recomputes
    /// the button state right away.
    /// </summary>
    partial void OnIsGoVisibleChanged(bool value)
        => GoToBestButtonState();

    partial void OnIsStartVisibleChanging(bool value)
        => Logger.LogInformation("{ToVisibility} start button", value ? "Showing" : "Hiding");

    partial void OnIsStartVisibleChanged(bool value)
    {
        // When Start is hidden with both buttons false and countdown mode off, ShowCountdownBtn
        // stays false and the next check sets ShowCycleBtn to true, so the cycle button appears.
        if (ShowCountdownBtn == value)
        {
            ShowCountdownBtn = IsCountdownMode || IsCountingDown;
        }

        if (ShowCycleBtn == value && ShowCountdownBtn == value)
        {
            ShowCycleBtn = !value;
        }
    }

    partial void OnShowCountdownBtnChanged(bool value)
    {
        // Setting one button flag forces the other to the opposite value. The reverse hook then
        // finds them already different, so the pair does not keep flipping.
        if (ShowCycleBtn == value)
        {
            ShowCycleBtn = !value;
        }
    }

    partial void OnShowCycleBtnChanged(bool value)
    {
        if (ShowCountdownBtn == value)
        {
            ShowCountdownBtn = !value;
        }
    }
}
