/*
 * Wraps whichever INavigator is currently loaded so that callers can hold one fixed object. Each
 * member passes through to the inner navigator. The wrapper's own events re-raise the inner
 * navigator's events through handlers that LoadNavigator attaches and that UnloadNavigator or
 * Dispose detach. When nothing is loaded, the inner reference points at a private NoOpNavigator
 * that reports fixed positions, returns false from its bool moves and ignores subscriptions.
 * Subscribers attach to the wrapper rather than to the inner navigator, so their subscriptions
 * survive swapping one navigator for another.
 */
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Properties;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ELBELIA.Alta.Managers;

public sealed partial class NavigatorManager
{
    /// <summary>
    /// NavigatorManager exposes this as its Navigator. LoadNavigator, UnloadNavigator and Dispose
    /// are the only members that change the inner target.
    /// </summary>
    private class NavigatorWrapper : INavigator
    {
        /// <summary>
        /// Created once per wrapper and recognised by reference. A different NoOpNavigator instance
        /// passed to LoadNavigator would therefore count as loaded.
        /// </summary>
        private readonly INavigator _noOpNavigator;
        private readonly ILogger _logger;

        /// <summary>
        /// Not null after construction unless LoadNavigator is handed null. In that case the
        /// guarded members throw InvalidOperationException through ThrowIfNavigatorIsNull.
        /// </summary>
        private INavigator _navigator;

        public NavigatorWrapper(ILogger<NavigatorWrapper> logger)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            _noOpNavigator = new NoOpNavigator();
            _navigator = _noOpNavigator;
        }

        /// <summary>
        /// Exact negation of IsNoOpNavigator, so it is false both when the no-op instance is in
        /// place and when null was loaded.
        /// </summary>
        public bool IsLoaded => _navigator != null && !ReferenceEquals(_navigator, _noOpNavigator);

        public event EventHandler<CurrentCollectorPieceChangedEventArgs> CurrentCollectorPieceChanged;

        public event EventHandler<AsyncEventArgs> NavigationPathCompleted;

        public event EventHandler<PlotChangedEventArgs> PlotChanged;

        public event EventHandler<AsyncEventArgs> RowCompleted;

        public NavigationDirection StartingSecondaryDirection => _navigator.StartingSecondaryDirection;

        public NavigationDirection CurrentPrimaryDirection
        {
            get
            {
                ThrowIfNavigatorIsNull();
                return _navigator.CurrentPrimaryDirection;
            }
        }

        public NavigationOrder NavigationOrder => _navigator.NavigationOrder;

        public ICollectorPiece CurrentCollectorPiece
        {
            get
            {
                ThrowIfNavigatorIsNull();
                return _navigator.CurrentCollectorPiece;
            }
        }

        public int CurrentObserver => _navigator.CurrentObserver;

        public PlotPosition CurrentObserverPlot
        {
            get
            {
                ThrowIfNavigatorIsNull();
                return _navigator.CurrentObserverPlot;
            }
        }

        public int NumberOfObservers => _navigator.NumberOfObservers;

        public NavigationPattern Pattern => _navigator.Pattern;

        public PlotPosition CurrentPrimaryObserverPlot => _navigator.CurrentPrimaryObserverPlot;

        public NavigationDirection CurrentSecondaryDirection => _navigator.CurrentSecondaryDirection;

        public NavigationDirection StartingPrimaryDirection => _navigator.StartingPrimaryDirection;

        private bool IsNoOpNavigator()
        {
            return _navigator == null || ReferenceEquals(_navigator, _noOpNavigator);
        }

        /// <summary>
        /// Detaches the same four handlers as UnloadNavigator, without logging, and returns to the
        /// no-op instance. A second call finds the no-op instance and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (!IsNoOpNavigator())
            {
                _navigator.CurrentCollectorPieceChanged -= WhenCurrentCollectionPieceChanges;
                _navigator.NavigationPathCompleted -= WhenNavigationPathCompletes;
                _navigator.PlotChanged -= WhenPlotChanges;
                _navigator.RowCompleted -= WhenRowCompletes;

                _navigator = _noOpNavigator;
            }
        }

        public IList<PlotPosition> GetNextList(PlotPosition startingPlot, int numberOfItems)
        {
            ThrowIfNavigatorIsNull();
            return _navigator.GetNextList(startingPlot, numberOfItems);
        }

        public IList<PlotPosition> GetPreviousList(PlotPosition startingPlot, int numberOfItems)
        {
            ThrowIfNavigatorIsNull();
            return _navigator.GetPreviousList(startingPlot, numberOfItems);
        }

        public ValueTask<bool> MoveCollectorPieceNext()
        {
            ThrowIfNavigatorIsNull();
            return _navigator.MoveCollectorPieceNext();
        }

        public async ValueTask MoveToAnyLocation(PlotPosition position, bool resetObserver = false)
        {
            ThrowIfNavigatorIsNull();
            await _navigator.MoveToAnyLocation(position, resetObserver).ConfigureAwait(false);
        }

        public ValueTask<bool> MoveToNextLocation()
        {
            ThrowIfNavigatorIsNull();
            return _navigator.MoveToNextLocation();
        }

        public ValueTask<bool> MoveToPreviousLocation()
        {
            ThrowIfNavigatorIsNull();
            return _navigator.MoveToPreviousLocation();
        }

        public PlotPosition PeekNext()
        {
            ThrowIfNavigatorIsNull();
            return _navigator.PeekNext();
        }

        public ICollectorPiece PeekNextCollectorPiece()
        {
            ThrowIfNavigatorIsNull();
            return _navigator.PeekNextCollectorPiece();
        }

        public PlotPosition GetPlotForObserver(int observer) => _navigator.GetPlotForObserver(observer);

        /// <summary>
        /// Order matters here. The previous navigator is detached first so its events stop reaching
        /// this wrapper. The new one is then stored and subscribed, and only after that are the two
        /// initial events raised, so subscribers read the new navigator's state. Passing null or
        /// the wrapper's own no-op instance leaves nothing subscribed and raises no events.
        /// </summary>
        public async Task LoadNavigator(INavigator navigator)
        {
            UnloadNavigator();

            _navigator = navigator;

            if (!IsNoOpNavigator())
            {
                _navigator.CurrentCollectorPieceChanged += WhenCurrentCollectionPieceChanges;
                _navigator.NavigationPathCompleted += WhenNavigationPathCompletes;
                _navigator.PlotChanged += WhenPlotChanges;
                _navigator.RowCompleted += WhenRowCompletes;

                // Announces the new navigator's current collector piece with no previous piece and
                // primaryChanged set to true.
                RaiseCurrentCollectorPieceChanged(new CurrentCollectorPieceChangedEventArgs(
                    previous: null,
                    current: _navigator.CurrentCollectorPiece,
                    primaryChanged: true
                    ));

                // Awaited, so LoadNavigator, and through it NavigatorManager.ActivateNavigator,
                // does not finish until the plot-change subscribers have been invoked.
                await RaisePlotChanged(new PlotChangedEventArgs(
                    isPatternComplete: false,
                    currentObserverPlot: _navigator.CurrentObserverPlot)
                {
                    IsLocationChange = true,  // notify harvest to refresh all
                }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Logs and detaches only when a real navigator is in place, but always resets _navigator
        /// to the no-op instance. This also clears a null left by LoadNavigator(null).
        /// </summary>
        public void UnloadNavigator()
        {
            if (!IsNoOpNavigator())
            {
                _logger.LogDebug("Unloading navigator");
                _navigator.CurrentCollectorPieceChanged -= WhenCurrentCollectionPieceChanges;
                _navigator.NavigationPathCompleted -= WhenNavigationPathCompletes;
                _navigator.PlotChanged -= WhenPlotChanges;
                _navigator.RowCompleted -= WhenRowCompletes;
            }

            _navigator = _noOpNavigator;
        }

        /// <summary>
        /// The sender is the inner navigator, not the wrapper. Compare NavigationPathCompleted,
        /// which passes the wrapper, and RowCompleted, which passes on the original sender.
        /// </summary>
        private void RaiseCurrentCollectorPieceChanged(CurrentCollectorPieceChangedEventArgs args)
            => CurrentCollectorPieceChanged?.Invoke(_navigator, args);

        /// <summary>
        /// Times the awaited PlotChanged subscribers and logs the elapsed milliseconds along with
        /// the plot and the IsLocationChange flag.
        /// </summary>
        private async Task RaisePlotChanged(PlotChangedEventArgs args)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            await PlotChanged.InvokeAsync(_navigator, args).ConfigureAwait(false);
            _logger.LogDebug("Notify plot changed to {0} relocate: {1} ({2} ms)", args.CurrentObserverPlot, args.IsLocationChange, stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Catches only a null _navigator. While the no-op instance is in place the check passes
        /// and the no-op results are returned.
        /// </summary>
        private void ThrowIfNavigatorIsNull()
        {
            if (_navigator == null)
            {
                throw new InvalidOperationException(Resource.NoNavigatorHasBeenLoaded_NavigatorWrapper_ThrowIfNavigatorIsNull);
            }
        }

        /// <summary>
        /// Forwards e unchanged and synchronously; the logged duration covers only the wrapper's
        /// own subscribers.
        /// </summary>
        private void WhenCurrentCollectionPieceChanges(object sender, CurrentCollectorPieceChangedEventArgs e)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            RaiseCurrentCollectorPieceChanged(e);
            _logger.LogDebug("Notify collector piece change from {0} to {1} ({2} ms)", e.Previous?.CurrentCollector, e.Current?.CurrentCollector, stopwatch.ElapsedMilliseconds);
        }

        /// <summary>
        /// async void because EventHandler returns void. The forwarding work is handed to
        /// e.HandleAsync, and the wrapper is passed as the sender.
        /// </summary>
        private async void WhenNavigationPathCompletes(object sender, AsyncEventArgs e)
        {
            await e.HandleAsync(async () =>
            {
                await NavigationPathCompleted.InvokeAsync(this).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds fresh args that carry only IsPatternComplete, CurrentObserverPlot and
        /// IsLocationChange, then raises them through RaisePlotChanged so the same timing log
        /// applies.
        /// </summary>
        private async void WhenPlotChanges(object sender, PlotChangedEventArgs e)
        {
            await e.HandleAsync(async () =>
            {
                await RaisePlotChanged(new PlotChangedEventArgs(
                      isPatternComplete: e.IsPatternComplete,
                      currentObserverPlot: e.CurrentObserverPlot)
                {
                    IsLocationChange = e.IsLocationChange,
                }).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Passes on the inner navigator's sender rather than the wrapper, unlike
        /// WhenNavigationPathCompletes.
        /// </summary>
        private async void WhenRowCompletes(object sender, AsyncEventArgs e)
        {
            await e.HandleAsync(async () =>
            {
                await RowCompleted.InvokeAsync(sender).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Fixed navigator at PlotPosition(1, 1) with one observer. Its event accessors discard
        /// handlers, so it never raises anything.
        /// </summary>
        private class NoOpNavigator : INavigator
        {
            public ICollectorPiece CurrentCollectorPiece { get; } = new CollectorPiece(new[] { new PlotPosition(1, 1) }, false);

            public PlotPosition CurrentObserverPlot { get; } = new PlotPosition(1, 1);

            public PlotPosition CurrentPrimaryObserverPlot { get; } = new PlotPosition(1, 1);

            public void Dispose() { }

            public int CurrentObserver => 1;

            public NavigationOrder NavigationOrder => NavigationOrder.ScanThenResult;

            public int NumberOfObservers => 1;

            public NavigationPattern Pattern => NavigationPattern.RowSerpentine;

            public NavigationDirection CurrentSecondaryDirection => NavigationDirection.Right;

            public NavigationDirection StartingPrimaryDirection => NavigationDirection.Up;

            public NavigationDirection StartingSecondaryDirection => NavigationDirection.Right;

            public NavigationDirection CurrentPrimaryDirection => NavigationDirection.Up;

            public event EventHandler<CurrentCollectorPieceChangedEventArgs> CurrentCollectorPieceChanged
            {
                add { }
                remove { }
            }

            /// <summary>
            /// Ignores both arguments and returns a one-item list holding CurrentObserverPlot; for
            /// example, numberOfItems 5 or 0 both yield a list containing only (1, 1). SetCount
            /// grows the list to one slot so that the span write at index 0 is in range.
            /// </summary>
            public IList<PlotPosition> GetNextList(PlotPosition startingPlot, int numberOfItems)
            {
                var positions = new List<PlotPosition>(1);
                CollectionsMarshal.SetCount(positions, 1);
                var span = CollectionsMarshal.AsSpan(positions);
                span[0] = CurrentObserverPlot;

                return positions;
            }

            public PlotPosition GetPlotForObserver(int observer) => CurrentObserverPlot;

            /// <summary>
            /// Always empty, whatever the arguments.
            /// </summary>
            public IList<PlotPosition> GetPreviousList(PlotPosition startingPlot, int numberOfItems)
            {
                return new List<PlotPosition>();
            }

            /// <summary>
            /// Each bool move reports false and changes nothing; MoveToAnyLocation completes at
            /// once.
            /// </summary>
            public ValueTask<bool> MoveCollectorPieceNext() => ValueTask.FromResult(false);

            public ValueTask MoveToAnyLocation(PlotPosition position, bool resetObserver = false) => ValueTask.CompletedTask;

            public ValueTask<bool> MoveToNextLocation() => ValueTask.FromResult(false);

            public ValueTask<bool> MoveToPreviousLocation() => ValueTask.FromResult(false);

            public event EventHandler<AsyncEventArgs> NavigationPathCompleted
            {
                add { }
                remove { }
            }

            /// <summary>
            /// Both peeks return the current values, since this navigator never moves.
            /// </summary>
            public PlotPosition PeekNext() => CurrentPrimaryObserverPlot;

            public ICollectorPiece PeekNextCollectorPiece() => CurrentCollectorPiece;

            public event EventHandler<PlotChangedEventArgs> PlotChanged
            {
                add { }
                remove { }
            }

            public event EventHandler<AsyncEventArgs> RowCompleted
            {
                add { }
                remove { }
            }
        }
    }
}
