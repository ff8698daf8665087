using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Alta.Plugins; // For IPluginAccessor
using ELBELIA.Devices; // For ISessionDataProvider, IPlotCollector
using Newtonsoft.Json; // For JSON serialization of session data
using Microsoft.Extensions.Logging;
using AsyncAwaitBestPractices;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Alta.Builtins
{
    /// <summary>
    /// Provides access to the current session ID for plugins.
    /// </summary>
    [DorneBex.Core.Injectable<IHarvestSessionProvider>( DorneBex.Core.InjectAs.ForwardSingleton )]
    [DorneBex.Core.Injectable( DorneBex.Core.InjectAs.Singleton )]
    public sealed class BuiltInSessionService : IHarvestService, IDisposable, IHarvestSessionProvider
	{
		// Private constants
		private const string SessionIdPrefix = "session_";

		// Public constants
		public const string SessionIdName = "SessionId";
		private const string CurrentSessionIdKey = "CurrentSessionID";

		/// <summary>
		/// Represents an invalid or not found index value within the service.
		/// </summary>
		public const int IndexNotFound = -1;

		// Injected dependencies
		private readonly ILogger _logger;
		private readonly IMapProjectManager _mapStorageAccess;
		private readonly IPluginAccessor _pluginAccessor;
		private readonly ITraitProvider _traitProvider;

		/// <summary>
		/// Gets the property that represents the session ID.
		/// </summary>
		public readonly DeviceProperty<string> SessionIdProperty;

		/// <summary>
		/// Trait for the session ID.
		/// </summary>
		public readonly Trait SessionIdTrait;

		// Private fields
		private readonly List<ISessionDataProvider> _sessionDataProviders = new();
		private readonly Dictionary<string, object> _sessionDataStore = new();
		private IPlotCollector _activePlotCollector;
		private readonly string SessionIdDisplayName = Resource.BuiltInSessionService_BuiltInSessionService_Session_ID;
		private bool _disposed;

		// Private fields
		private string _sessionId;

		/// <summary>
		/// Initializes a new instance of the <see cref="BuiltInSessionService"/> class.
		/// </summary>
		/// <param name="pluginAccessor">Plugin accessor service.</param>
		/// <param name="mapProjectManager">Map storage service for data persistence.</param>
		/// <param name="traitProvider">Trait provider service.</param>
		public BuiltInSessionService(IPluginAccessor pluginAccessor, IMapProjectManager mapProjectManager,
			ITraitProvider traitProvider, ILogger<BuiltInSessionService> logger)
        {
            _pluginAccessor = pluginAccessor ?? throw new ArgumentNullException(nameof(pluginAccessor));
            _mapStorageAccess = mapProjectManager ?? throw new ArgumentNullException(nameof(mapProjectManager));
            _traitProvider = traitProvider ?? throw new ArgumentNullException(nameof(traitProvider));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            LoggerExtensions.LogDebug(_logger, "BuiltInSessionService initializing...");

            SessionIdTrait = new Trait(
                SessionIdName,
                SessionIdDisplayName,
                DataType.String)
            {
                DataSource = TraitDataSource.DeviceProperty,
                Hidden = true
            };

            // The property starts out null, so readers see no session id until collection is first
            // enabled.
            SessionIdProperty = new DeviceProperty<string>(SessionIdName, SessionIdDisplayName, null, true);


            LoggerExtensions.LogDebug(_logger, "BuiltInSessionService initialized successfully. Complex service discovery will occur in OnEnterHarvest.");
            _traitProvider.CustomizeTrait += WhenCustomizeTrait;
        }

		/// <inheritdoc />
		public void Dispose()
		{
			// The _disposed flag makes repeated Dispose calls do nothing. The CustomizeTrait
			// subscription from the constructor stays attached.
			if (!_disposed)
			{
				_disposed = true;
				// Unsubscribe from events to prevent memory leaks
				if (_activePlotCollector != null)
				{
					try
					{
						_activePlotCollector.CollectionEnabledChanged -= OnCollectionEnabledChanged;
						_logger.LogInformation( "Unsubscribed from _activePlotCollector.CollectionEnabledChanged event." );
					}
					catch ( Exception ex )
					{
						_logger.LogError( ex, "Error unsubscribing from _activePlotCollector.CollectionEnabledChanged event." );
					}
				}
			}
		}

		/// <inheritdoc/>
		public IEnumerable<HarvestButton> HarvestButtons => Array.Empty<HarvestButton>();

		/// <summary>
		/// Handles harvest entry - initializes complex services using stored provider factory.
		/// </summary>
		/// <param name="harvestConfiguration">Harvest configuration settings.</param>
		/// <returns>A task that completes when initialization has finished.</returns>
		public async Task OnEnterHarvest( HarvestConfiguration harvestConfiguration)
		{
			_logger.LogInformation( "OnEnterHarvest: Initializing complex services..." );

			try
			{
				if( !_mapStorageAccess.MapAccess.IsLoaded )
				{
					_logger.LogError( "IMapStorage (via _mapStorageAccess.Storage) is not available. Ensure a map is loaded/active." );
					throw new InvalidOperationException( "IMapStorage (via _mapStorageAccess.Storage) is not available. Ensure a map is loaded/active." );
				}

				IReadOnlyList<Trait> existingTraits = await _mapStorageAccess.MapAccess.Storage.GetAllTraits();
				var sessionIdTraitExists = existingTraits.Any( trait => trait.Name == SessionIdName );

				// Only add if not exists
				if( !sessionIdTraitExists )
				{
					_logger.LogInformation( "SessionId trait not found in map storage. Adding it now..." );
					// The trait is saved only when no trait with the same name exists, so entering
					// harvest again on the same map does not add a duplicate.
					await _mapStorageAccess.MapAccess.Storage.DoInTransaction( async _ =>
					{
						await _mapStorageAccess.MapAccess.Storage.SaveTrait( SessionIdTrait ).ConfigureAwait( false );
					} ).ConfigureAwait( false );
					_logger.LogInformation( "Successfully added SessionId trait to map storage." );
				}
				else
				{
					_logger.LogInformation( "SessionId trait already exists." );
				}
			}
			catch ( Exception ex )
			{
				_logger.LogError( ex, "Failed to initialize session in map storage." );
				// A map that is not loaded, or a failed trait save, stops harvest entry. Failures
				// in the later steps are only logged.
				throw;
			}

			try
			{
				if( _activePlotCollector != null )
				{
					_activePlotCollector.CollectionEnabledChanged -= OnCollectionEnabledChanged;
				}
				_activePlotCollector = _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface;
				if( _activePlotCollector == null )
				{
					_logger.LogWarning( "_activePlotCollector is null. Plot collection events will not be available." );
				}
				else
				{
					// Each entry into harvest first unsubscribes the earlier collector, so
					// Dispose only needs to unsubscribe the collector that was seen last.
					_activePlotCollector.CollectionEnabledChanged += OnCollectionEnabledChanged;
					_logger.LogInformation( "Successfully subscribed to _activePlotCollector.CollectionEnabledChanged event." );
				}
			}
			catch ( Exception ex )
			{
				_logger.LogError( ex, "Failed to initialize _activePlotCollector or subscribe to events." );
			}

			try
			{
				LoggerExtensions.LogInformation( _logger, $"Discovering {nameof(ISessionDataProvider)} implementations from facade..." );

				IList<ISessionDataProvider> allSessionDataProviders = _pluginAccessor.Plugins.HarvestSessionDataProviders.AllServiceInterfaces;

				if( allSessionDataProviders != null && allSessionDataProviders.Any() )
				{
					var validProviders = allSessionDataProviders
						.Where( p => p != null )
						.ToList();

					if( validProviders.Count > 0 )
					{
						// The cached list is replaced only when at least one non-null provider is
						// found. An empty or null result leaves the providers from an earlier
						// entry in place.
						_sessionDataProviders.Clear();
						_sessionDataProviders.AddRange( validProviders );
						LoggerExtensions.LogInformation( _logger, $"Discovered and registered {_sessionDataProviders.Count} {nameof(ISessionDataProvider)} implementation(s):" );
						foreach( ISessionDataProvider provider in _sessionDataProviders )
						{
							LoggerExtensions.LogInformation( _logger, $" - {provider.GetType().FullName}" );
						}
					}
					else
					{
						LoggerExtensions.LogInformation( _logger, $"No valid (non-null) {nameof(ISessionDataProvider)} implementations found after filtering." );
					}
				}
				else
				{
					if( _sessionDataProviders.Any() )
					{
						LoggerExtensions.LogInformation( _logger, $"Discovered and registered {_sessionDataProviders.Count} {nameof(ISessionDataProvider)} implementation(s):" );
						foreach( ISessionDataProvider provider in _sessionDataProviders )
						{
							LoggerExtensions.LogInformation( _logger, $" - {provider.GetType().FullName}" );
						}
					}
					else
					{
						LoggerExtensions.LogInformation( _logger, $"No {nameof(ISessionDataProvider)} implementations found or GetServices returned null/empty." );
					}
				}
			}
			catch ( Exception ex )
			{
				_logger.LogError( ex, $"Failed to discover {nameof(ISessionDataProvider)} implementations from facade." );
			}

			LoggerExtensions.LogInformation( _logger, "OnEnterHarvest: Complex service initialization completed." );
			// Reports the number of cached providers. Providers that are registered later are
			// still picked up, because they are read again when collection starts.
			ServiceInitialized?.Invoke( _sessionDataProviders.Count );
		}

		/// <summary>
		/// Handles harvest exit.
		/// </summary>
		/// <returns>A completed task.</returns>
		public Task OnExitHarvest()
		{
			return Task.CompletedTask;
		}

		// The harvest screen calls the plugin form of IHarvestService.
		void IHarvestService.OnEnterHarvest( IPluginHost pluginHost, IHarvestScreenManager manager, IApplicationServiceProvider serviceProvider ) =>
			OnEnterHarvest( new HarvestConfiguration( pluginHost.NavigationOrder ) ).SafeFireAndForget();

		void IHarvestService.OnExitHarvest() => OnExitHarvest().SafeFireAndForget();

		/// <summary>
		/// Gets the property that represents the session ID.
		/// </summary>
		public IDataSourceProperty SessionIdDataSource => SessionIdProperty;

		/// <summary>
		/// Gets the current session ID.
		/// </summary>
		/// <returns>The current session ID, or null if no session is active.</returns>
		public string GetCurrentSessionId()
		{
			return _sessionId;
		}

		/// <summary>
		/// Event raised when the session ID is changed.
		/// </summary>
		public event Action<string> SessionIdChanged;

		/// <summary>
		/// Occurs when a new session ID has been requested and generated.
		/// </summary>
		public event Action<string> SessionIdGenerated;

		/// <summary>
		/// Occurs when session data has been aggregated from providers.
		/// </summary>
		public event Action<Dictionary<string, object>> SessionDataAggregated;

		/// <summary>
		/// Occurs when session data has been successfully saved.
		/// </summary>
		public event Action<string, string> SessionDataSaved;

		/// <summary>
		/// Occurs when the service has been initialized.
		/// </summary>
		public event Action<int> ServiceInitialized;

		/// <summary>
		/// Occurs when the collection state changes.
		/// </summary>
		public event Action<bool> CollectionStateChanged;

		/// <summary>
		/// Occurs when session data has been added or changed.
		/// </summary>
		public event Action<string, object> SessionDataChanged;

		private void WhenCustomizeTrait( object sender, DevicePropertyTraitCustomizationEventArgs e )
		{
			// Only the session id property is customized, and only when no other handler has
			// claimed it. The |= can turn repetition on but never off, so a value already set to
			// true by an earlier handler is kept.
			if( e.Handled || !e.DeviceProperty.Equals( SessionIdDataSource ) )
				return;

			// The active collector is read live instead of using _activePlotCollector, so this
			// works even before OnEnterHarvest runs. It falls back to false when no collector
			// exists or the collector is not repetition-aware.
			var repeatingTrait = ( _pluginAccessor.Plugins.PlotCollectors.ActivePlotCollectorInterface as ITraitRepetitionAware )?.AreAllTraitsRepetitive ?? false;
			e.IsRepetitive |= repeatingTrait;
		}
		private async void OnCollectionEnabledChanged( object sender, CollectionEnabledChangedArgs collectionEnabledChangedArgs )
		{
			_logger.LogInformation( $"{nameof(IPlotCollector)}.{nameof(IPlotCollector.CollectionEnabledChanged)} event received. newValue: {collectionEnabledChangedArgs.NewValue} oldValue: {collectionEnabledChangedArgs.OriginalValue}" );

			CollectionStateChanged?.Invoke( collectionEnabledChangedArgs.NewValue );

			// Turning collection off keeps the current session id. A new id is created only on the
			// next enable.
			if( !collectionEnabledChangedArgs.NewValue )
			{
				_logger.LogInformation( "Collection disabled. No action taken for session data aggregation/serialization." );
				return;
			}

			// Everything after this point runs inside HandleAsync, so the plot collector can
			// observe when session setup finishes. Exceptions thrown here would escape an async
			// void handler, which is why every later step catches and logs its own errors.
			await collectionEnabledChangedArgs.HandleAsync( async () =>
			{
				_logger.LogInformation( "Collection enabled. Requesting new session and initiating session data aggregation, serialization, and saving." );

				// The new id must exist before aggregation, because the JSON is saved under
				// _sessionId as its setting key. If this line ran later, the data would be stored
				// under the previous session's id or a null key.
				await StartNewSession();

				string jsonData;
				try
				{
					// Continue with session data aggregation, serialization, and saving
					var sessionData = new Dictionary<string, object>( _sessionDataStore ?? new Dictionary<string, object>() );

					IEnumerable<ISessionDataProvider> registeredProviders = _pluginAccessor.Plugins.HarvestSessionDataProviders.AllServiceInterfaces ?? Enumerable.Empty<ISessionDataProvider>();
					// Distinct removes providers that appear both in the fresh plugin list and in
					// the list cached at harvest entry, so none contributes twice. It compares by
					// reference equality unless a provider overrides Equals. The query is lazy, so
					// every Any() and foreach enumerates the plugin list again.
					IEnumerable<ISessionDataProvider> allProviders = registeredProviders.Concat( _sessionDataProviders ).Distinct();

					if( allProviders.Any() )
					{
						foreach( ISessionDataProvider provider in allProviders )
						{
							try
							{
								if( !provider.IsSessionDataEnabled )
								{
									_logger.LogInformation( $"Skipping provider '{provider.SessionProviderName}' because {nameof(ISessionDataProvider.IsSessionDataEnabled)} is false." );
									continue;
								}

								IReadOnlyDictionary<string, object> providerData = provider.GetSessionData();
								if( providerData != null )
								{
									foreach ( KeyValuePair<string, object> kvp in providerData )
									{
										// Append provider name to the key to avoid collisions
										var uniqueKey = $"{kvp.Key}_{provider.SessionProviderName}";
										if( sessionData.ContainsKey( uniqueKey ) )
										{
											_logger.LogWarning( $"Session data key collision: Key '{uniqueKey}' from provider '{provider.SessionProviderName}' will overwrite existing value." );
										}
										sessionData[uniqueKey] = kvp.Value;
										_logger.LogInformation( $"Session data for key '{uniqueKey}' from provider '{provider.SessionProviderName}' added/updated." );
									}
								}
								else
								{
									_logger.LogWarning( $"Provider '{provider.GetType().FullName}' returned null data." );
								}
							}
							catch( Exception ex )
							{
								_logger.LogError( ex, $"Error retrieving data from provider '{provider.GetType().FullName}'. Data from this provider will be skipped." );
							}
						}
					}

					// Subscribers receive a copy, so changing it does not alter what gets
					// serialized.
					SessionDataAggregated?.Invoke( new Dictionary<string, object>( sessionData ) );

					jsonData = JsonConvert.SerializeObject( sessionData, Formatting.Indented );
					_logger.LogInformation( "Session data aggregated and serialized to JSON: {SessionDataJson}", jsonData );

					// Data is skipped only when there are no providers at all and nothing was
					// stored. If enabled providers return no data, an empty "{}" is still saved
					// under the new id.
					if( !allProviders.Any() && sessionData?.Count == 0 )
					{
						_logger.LogInformation( "No session data providers found and no meaningful session data to save. Skipping map storage save." );
						return;
					}
				}
				catch( Exception ex )
				{
					_logger.LogError( ex, "Failed to serialize session data. Data will not be saved." );
					return;
				}

				try
				{
					if( !_mapStorageAccess.MapAccess.IsLoaded )
					{
						_logger.LogError( "IMapStorage is not available. Cannot save session data." );
						return;
					}
					// Each session's JSON goes under its own key, which is the session id. The
					// CurrentSessionID setting is the pointer to the latest one.
					await _mapStorageAccess.MapAccess.Storage.SaveSetting( _sessionId, jsonData );
					_logger.LogInformation( "Successfully saved session data for {SessionIdName} {SessionId} to map storage. Data: {SessionDataJson}", SessionIdName, _sessionId, jsonData );
					SessionDataSaved?.Invoke( _sessionId, jsonData );
				}
				catch( Exception ex )
				{
					_logger.LogError( ex, "Failed to save session data for {SessionIdName} {SessionId} to map storage. Data: {SessionDataJson}", SessionIdName, _sessionId, jsonData );
				}
			} );
		}

        public void RequestNewSessionId()
        {
            // The id has one-second resolution, so two sessions started within the same UTC second
            // get the same id and the later session's data setting overwrites the earlier one.
            // Example: a start at 14:03:07 UTC on the 5th of a month yields "session_" plus
            // "yyyyMMdd" then "140307".
            _sessionId = $"{SessionIdPrefix}{DateTime.UtcNow:yyyyMMddHHmmss}";
            _logger.LogInformation( "New {SessionIdName} requested and generated {SessionId}", SessionIdName, _sessionId );

            SessionIdProperty?.SetValue( _sessionId );

            SessionIdChanged?.Invoke( _sessionId );
            SessionIdGenerated?.Invoke( _sessionId );
        }

        private async Task StartNewSession()
        {
            RequestNewSessionId();

            try
            {
                // When no map is loaded, the id has already been generated and published in memory
                // but is not persisted.
                if( !_mapStorageAccess.MapAccess.IsLoaded )
                {
                    _logger.LogError( "IMapStorage is not available. Cannot save SessionId." );
                    return;
                }
                await _mapStorageAccess.MapAccess.Storage.SaveSetting( CurrentSessionIdKey, _sessionId );
                _logger.LogInformation( "Successfully saved {SessionIdName} {SessionId} to map storage.", SessionIdName, _sessionId );
            }
            catch( Exception ex )
            {
                _logger.LogError( ex, "Failed to save {SessionIdName} {SessionId} to map storage.", SessionIdName, _sessionId );
            }
        }


		/// <summary>
		/// Adds or updates a value in the transient session data store.
		/// This data will be collected when the session is saved.
		/// </summary>
		/// <param name="key">The key for the session data. Should ideally be unique within the scope of what's being reported.</param>
		/// <param name="data">The value to store. Must be serializable.</param>
		public void AddSessionData(string key, object data )
		{
			// Null and empty keys are rejected. A null value is accepted and serialized as JSON
			// null.
			if( string.IsNullOrEmpty( key ) )
			{
				_logger.LogWarning( "AddSessionData called with a null or empty key. Data will not be stored." );
				return;
			}
			_sessionDataStore[key] = data;
			SessionDataChanged?.Invoke( key, data );
			_logger.LogWarning( "Session data added/updated for key {Key}", key );
		}

        /// <summary>
		/// INTERNAL USE ONLY: Retrieves an object from the session store.
		/// DO NOT USE FOR REPORTING/SAVING.
		/// </summary>
		public object GetSessionDataInternal(string key )
        {
            return !string.IsNullOrEmpty(key) ? _sessionDataStore.GetValueOrDefault( key ) : null;
        }
	}
}
