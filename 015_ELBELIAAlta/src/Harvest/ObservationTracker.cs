/*
 * Keeps a queue of plot positions ahead of the observers, drawn from the navigator, for the
 * harvest observation dialog. PopPostHarvestPositions tops the queue up and removes one observer
 * group from its front, while GetPreHarvestPositions only reads that group. The queue is cleared
 * when the navigator changes, when a location change comes while random navigation is on, and on
 * Reset or Cleanup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.Harvest
{
    public class ObservationTracker : ICleanup, IObservationTracker
    {
        private readonly INavigator _navigator;
        private List<PlotPosition> _positions;
        private readonly INavigatorManager _navigatorManager;
        private readonly IMapStorageAccess _storageAccess;

        public ObservationTracker(INavigatorManager navigatorManager, IMapStorageAccess storageAccess)
        {
            _navigatorManager = navigatorManager ?? throw new ArgumentNullException("navigatorManager");
            _storageAccess = storageAccess;

            _navigator = _navigatorManager.Navigator;
            _navigatorManager.NavigatorChanged += WhenNavigatorChanges;
            _navigator.CurrentCollectorPieceChanged += WhenCollectorPieceChanges;

            _positions = new List<PlotPosition>();
        }

        private void WhenCollectorPieceChanges(object sender, CurrentCollectorPieceChangedEventArgs e)
        {
            // Only location changes clear the queue, and only while random navigation is on; other
            // piece changes keep it.
            if (e.IsLocationChange && ReservedSettings.IsRandomNavigationEnabled(_storageAccess))
            {
                _positions.Clear();
            }
        }

        private void WhenNavigatorChanges(object sender, EventArgs e)
        {
            _positions.Clear();
        }

        private void FetchNext()
        {
            // An empty queue is seeded with the current observer plot plus the NumberOfObservers -
            // 1 plots after it; a non-empty one gets NumberOfObservers more after its last entry.
            if (_positions.Count == 0)
            {
                _positions = GetNextNavigatorPositionsFromCurrentObserverPlot();
                return;
            }

            var nextPositions = GetNextNavigatorPositionsFromLastPlotPositions();
            _positions.AddRange(nextPositions);
        }

        private List<PlotPosition> GetNextNavigatorPositionsFromCurrentObserverPlot()
        {
            var nextPositionsInList = new List<PlotPosition>
            {
                _navigator.CurrentObserverPlot
            };

            foreach (var position in _navigator.GetNextList(_navigator.CurrentObserverPlot, _navigator.NumberOfObservers - 1))
            {
                nextPositionsInList.Add(position);
            }
            return nextPositionsInList;
        }

        private List<PlotPosition> GetNextNavigatorPositionsFromLastPlotPositions()
        {
            var nextPositionsInList = new List<PlotPosition>();

            foreach (var position in _navigator.GetNextList(_positions[_positions.Count - 1], _navigator.NumberOfObservers))
            {
                nextPositionsInList.Add(position);
            }
            return nextPositionsInList;
        }

        public IList<PlotPosition> PopPostHarvestPositions()
        {
            // The first call only primes the queue and returns nothing. With two observers and
            // current plot P1: the first call gives [] and leaves [P1, P2]; the next appends P3
            // and P4, returns [P1, P2] and leaves [P3, P4].
            if (_positions == null || _positions.Count == 0)
            {
                FetchNext();
                return new List<PlotPosition>();
            }

            FetchNext();
            var result = _positions.Take(_navigator.NumberOfObservers).ToList();
            foreach (var r in result)
            {
                _positions.Remove(r);
            }

            return result;
        }
        public IList<PlotPosition> GetPreHarvestPositions()
        {
            // A peek: empty until a pop has primed the queue, else the first NumberOfObservers
            // positions, which stay queued.
            if (_positions == null || _positions.Count == 0)
            {
                return new List<PlotPosition>();
            }

            var result = _positions.Take(_navigator.NumberOfObservers).ToList();
            return result;
        }

        public void Cleanup()
        {
            // Unhooks from the manager and from the navigator read in the constructor; Dispose
            // comes here too.
            _navigatorManager.NavigatorChanged -= WhenNavigatorChanges;
            _navigator.CurrentCollectorPieceChanged -= WhenCollectorPieceChanges;
            _positions.Clear();
        }

        public void Reset()
        {
            _positions.Clear();
        }

        public void Dispose()
        {
            Cleanup();
        }
    }
}
