/*
 * Keeps a queue of upcoming plot positions drawn from the navigator, in batches sized by its
 * observer count. Pops move the queue forward by one batch after topping it up, while the
 * pre-harvest read only peeks at the front batch. The queue is emptied when the navigator manager
 * reports a new navigator, when a location change arrives with random navigation enabled, on Reset
 * and on Cleanup. After any of these, the next pop only refills the queue and returns an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.Builtins
{
    public class ObservationTracker : ICleanup
    {
        private readonly INavigator _navigator;

        /// <summary>
        /// Shared queue whose front NumberOfObservers entries form the current batch.
        /// </summary>
        private List<PlotPosition> _positions;
        private readonly INavigatorManager _navigatorManager;
        private readonly IMapStorageAccess _storageAccess;

        public ObservationTracker(INavigatorManager navigatorManager, IMapStorageAccess storageAccess)
        {
            if (navigatorManager == null)
                throw new ArgumentNullException("navigatorManager");
            _navigatorManager = navigatorManager;
            _storageAccess = storageAccess;
            _navigator = _navigatorManager.Navigator;
            // Both subscriptions are removed again in Cleanup.
            _navigatorManager.NavigatorChanged += WhenNavigatorChanges;
            _navigator.CurrentCollectorPieceChanged += WhenCollectorPieceChanges;
            _positions = new List<PlotPosition>();
        }

        private void WhenCollectorPieceChanges(object sender, CurrentCollectorPieceChangedEventArgs e)
        {
            if (e.IsLocationChange)
            {
                if (ReservedSettings.IsRandomNavigationEnabled(_storageAccess))
                {
                    _positions.Clear();
                }
            }
        }

        private void WhenNavigatorChanges(object sender, EventArgs e)
        {
            _positions.Clear();
        }

        private void FetchNext()
        {
            // An empty queue restarts from the current observer plot; otherwise the next batch
            // continues after the last queued position.
            if (_positions.Count == 0)
            {
                _positions = GetNextNavigatorPositionsFromCurrentObserverPlot();
                return;
            }
            var next = GetNextNavigatorPositionsFromLastPlotPositions();
            _positions.AddRange(next);
        }

        private List<PlotPosition> GetNextNavigatorPositionsFromCurrentObserverPlot()
        {
            var result = new List<PlotPosition> { _navigator.CurrentObserverPlot };
            // The current plot plus NumberOfObservers - 1 successors makes one full batch, so 3
            // observers give the current plot and the 2 plots after it.
            foreach (var plotPosition in _navigator.GetNextList(_navigator.CurrentObserverPlot, _navigator.NumberOfObservers - 1))
            {
                result.Add(plotPosition);
            }
            return result;
        }

        private List<PlotPosition> GetNextNavigatorPositionsFromLastPlotPositions()
        {
            var result = new List<PlotPosition>();
            foreach (var plotPosition in _navigator.GetNextList(_positions[_positions.Count - 1], _navigator.NumberOfObservers))
            {
                result.Add(plotPosition);
            }
            return result;
        }

        /// <summary>
        /// This method will pop the next @NumberOfObservers from the navigator
        /// </summary>
        public IList<PlotPosition> PopPostHarvestPositions()
        {
            if (_positions == null || _positions.Count == 0)
            {
                // This call only primes the queue, so the caller gets nothing this time.
                FetchNext();
                return new List<PlotPosition>();
            }

            // Topping up first keeps a full batch behind the one being popped: with 3 observers,
            // [c,n1,n2] grows to [c..n5], [c,n1,n2] is returned and [n3,n4,n5] stays for
            // GetPreHarvestPositions.
            FetchNext();
            var result = _positions.Take(_navigator.NumberOfObservers).ToList();
            foreach (var plotPosition in result)
            {
                _positions.Remove(plotPosition);

            }

            return result;
        }

        public IList<PlotPosition> GetPreHarvestPositions()
        {
            if (_positions == null || _positions.Count == 0)
            {

                return new List<PlotPosition>();
            }

            // Peeks at the front batch without removing it.
            return _positions.Take(_navigator.NumberOfObservers).ToList();

        }


        public void Cleanup()
        {
            _navigatorManager.NavigatorChanged -= WhenNavigatorChanges;
            _navigator.CurrentCollectorPieceChanged -= WhenCollectorPieceChanges;
            _positions.Clear();
            
        }

        public void Reset()
        {
             _positions.Clear();
        }
    }
}
