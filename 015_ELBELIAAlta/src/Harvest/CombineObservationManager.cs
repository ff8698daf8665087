/*
 * Holds the combine's observation settings: the automatic popup flag, which starts on, the button
 * it is paired with, and an observation tracker.
 */
using JS.Common.Logging;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.Harvest
{
    public class CombineObservationManager : ICombineObservationManager
    {
        private IObservationTracker _observationTracker;
        private readonly INavigatorManager _navigatorManager;
        private readonly IMapStorageAccess _storage;
        public CombineObservationManager(IMapStorageAccess storage, INavigatorManager navigatorManager)
        {
            _storage = storage;
            _navigatorManager = navigatorManager;
            IsAutomaticObservationPopupEnabled = true;
        }

        public bool IsAutomaticObservationPopupEnabled { get; set; }

        public IObservationTracker ObservationTracker
        {
            // Built from the navigator and storage on first read unless one was assigned;
            // assigning null makes the next read build a fresh one.
            get { return _observationTracker ?? (_observationTracker = new ObservationTracker(_navigatorManager, _storage)); }
            set { _observationTracker = value; }
        }
        
        public ICombineObservationButton CombineObservationButton { get; set; }
    }
}
