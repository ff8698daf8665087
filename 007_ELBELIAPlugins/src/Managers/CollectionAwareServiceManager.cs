/*
 * Keeps each registered ICollectionAware service told of the current data position and identifier
 * configuration. The constructor subscribes to storage, identifier-selection, navigator and plot
 * events. Each handler recomputes the affected state into two cached fields and then calls
 * UpdateAllServices from the ServiceManager base. UpdateService copies both cached values onto one
 * service. Sync runs the full recompute on demand, and Dispose detaches the same four handlers.
 */
using System;
using System.Threading.Tasks;
using ELBELIA.Alta;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices;
using ELBELIA.Plugins.Services;
using JS.Common.Logging;

namespace ELBELIA.Plugins.Managers
{
    public sealed class CollectionAwareServiceManager : ServiceManager<ICollectionAware>
    {
        public CollectionAwareServiceManager(
            IStorageManager storageManager,
            IIdentifierContext identifierContext,
            INavigatorManager navigatorManager,
            IPluginRegistryServiceFacade<ICollectionAware> collectionAware,
            ILogger logger)
            : base(collectionAware, logger)
        {
            if (storageManager == null) throw new ArgumentNullException("storageManager");
            if (identifierContext == null) throw new ArgumentNullException("identifierContext");
            if (navigatorManager == null) throw new ArgumentNullException("navigatorManager");

            _storageManager = storageManager;
            _identifierContext = identifierContext;
            _navigatorManager = navigatorManager;

            _storageManager.StorageChanged += WhenStorageChanges;
            _identifierContext.SelectedIdChanged += WhenIdentifierChanges;
            _navigatorManager.NavigatorChanged += WhenNavigatorChanges;
            _navigatorManager.Navigator.PlotChanged += WhenPlotChanges;

            // Only the position is computed here. The identifier configuration stays null until
            // Sync, a storage change or an identifier change runs UpdateIdentifierConfiguration.
            UpdatePosition();
        }

        /// <summary>
        /// Recomputes identifiers and position and pushes them to every service.
        /// </summary>
        public Task Sync()
        {
            UpdateIdentifierConfiguration();
            UpdatePosition();
            UpdateAllServices();
            // All work is synchronous, so the returned task has already completed when Sync
            // returns.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Detaches the four handlers attached in the constructor so the event sources stop calling
        /// into this manager.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _storageManager.StorageChanged -= WhenStorageChanges;
                _identifierContext.SelectedIdChanged -= WhenIdentifierChanges;
                _navigatorManager.NavigatorChanged -= WhenNavigatorChanges;
                _navigatorManager.Navigator.PlotChanged -= WhenPlotChanges;
            }
        }

        /// <summary>
        /// Every service receives the values cached by the most recent update, not freshly computed
        /// ones.
        /// </summary>
        protected override void UpdateService(ICollectionAware serviceInterface)
        {
            serviceInterface.DataPosition = _currentPosition;
            serviceInterface.Identifiers = _currentIdentifierConfiguration;
        }

        /// <summary>
        /// Fills up to three identifier slots from the selected ids. When storage is not loaded, or
        /// an id is not selected, that slot's name and display name stay empty strings rather than
        /// null.
        /// </summary>
        private void UpdateIdentifierConfiguration()
        {
            var id1 = string.Empty;
            var id2 = string.Empty;
            var id3 = string.Empty;

            var id1Name = string.Empty;
            var id2Name = string.Empty;
            var id3Name = string.Empty;

            if (_storageManager.IsStorageLoaded)
            {
                if (_identifierContext.Id1 != null)
                {
                    id1 = _identifierContext.Id1.Name;
                    id1Name = _identifierContext.Id1.DisplayName;
                }

                if (_identifierContext.Id2 != null)
                {
                    id2 = _identifierContext.Id2.Name;
                    id2Name = _identifierContext.Id2.DisplayName;
                }

                if (_identifierContext.Id3 != null)
                {
                    id3 = _identifierContext.Id3.Name;
                    id3Name = _identifierContext.Id3.DisplayName;
                }
            }

            // The first two arguments are fixed resource strings. Only the three optional id slots
            // vary between calls.
            _currentIdentifierConfiguration = new IdentifierConfiguration(
                Alta.Properties.Resource.Range_Row,
                Alta.Properties.Resource.StandardPlotId_PlotId,
                id1,
                id1Name,
                id2,
                id2Name,
                id3,
                id3Name);
        }

        /// <summary>
        /// The position is null unless a navigator exists, storage is loaded and the navigator's
        /// current collector piece has a current collector.
        /// </summary>
        private void UpdatePosition()
        {
            if (_navigatorManager.Navigator != null && _storageManager.IsStorageLoaded)
            {
                var navigator = _navigatorManager.Navigator;
                var mapAccess = _storageManager.MapAccess;
                var position = navigator.CurrentCollectorPiece.CurrentCollector;
                // GetDataPosition is asynchronous but is waited on here with
                // GetAwaiter().GetResult(), so the constructor and every handler block the calling
                // thread until it finishes. An exception it throws surfaces as itself rather than
                // wrapped in an AggregateException.
                _currentPosition = position == null
                    ? null
                    : DataPositionHelper.GetDataPosition(
                        position.Range,
                        position.Row,
                        mapAccess,
                        _identifierContext,
                        navigator).GetAwaiter().GetResult();
            }
            else
            {
                _currentPosition = null;
            }
        }

        /// <summary>
        /// Identifier and storage changes recompute both cached values, because the position lookup
        /// also reads the identifier context. Navigator and plot changes only move the position.
        /// </summary>
        private void WhenIdentifierChanges(object sender, EventArgs e)
        {
            UpdateIdentifierConfiguration();
            UpdatePosition();
            UpdateAllServices();
        }

        /// <summary>
        /// The identifier configuration is left as it was; only the position is recomputed.
        /// </summary>
        private void WhenNavigatorChanges(object sender, EventArgs e)
        {
            UpdatePosition();
            UpdateAllServices();
        }

        private void WhenPlotChanges(object sender, PlotChangedEventArgs e)
        {
            UpdatePosition();
            UpdateAllServices();
        }

        private void WhenStorageChanges(object sender, EventArgs e)
        {
            UpdateIdentifierConfiguration();
            UpdatePosition();
            UpdateAllServices();
        }

        private readonly IIdentifierContext _identifierContext;
        private readonly INavigatorManager _navigatorManager;
        private readonly IStorageManager _storageManager;
        /// <summary>
        /// Null whenever there is no navigator, no loaded storage or no current collector.
        /// </summary>
        private DataPosition _currentPosition;
        /// <summary>
        /// Null until the first call to UpdateIdentifierConfiguration, which the constructor does
        /// not make.
        /// </summary>
        private IdentifierConfiguration _currentIdentifierConfiguration;
    }
}
