using System;
using ELBELIA.Alta.Storage;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Plugins.Services;
using JS.Common.Logging;

namespace ELBELIA.Plugins.Managers
{
  /// <summary>
  /// Supplies map data consumers with the current map context and data extractor.
  /// </summary>
  public sealed class MapDataConsumerManager : ServiceManager<IMapDataConsumer>
  {
    private readonly IStorageManager _storageManager;

    /// <summary>
    /// Lazy so the storage map context and extractor are only read when a consumer asks for them;
    /// both are null whenever storage or its map access is missing.
    /// </summary>
    private Lazy<IMapDataExtractor> _currentExtractor;
    private Lazy<MapContext> _currentMapContext;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="mapDataConsumers"></param>
    /// <param name="storageManager"></param>
    /// <param name="logger"></param>
    public MapDataConsumerManager(IPluginRegistryServiceFacade<IMapDataConsumer> mapDataConsumers,
                                  IStorageManager storageManager,
                                  ILogger logger)
      : base(mapDataConsumers, logger)
    {
      if (null == storageManager)
        throw new ArgumentNullException("storageManager");
      _storageManager = storageManager;
      _storageManager.StorageChanged += WhenStorageChanges;
      // Runs once here so consumers registered before any storage change get the current context;
      // the base constructor has already set up the consumer list.
      UpdateAllServices();
    }

    /// <summary>
    /// Refreshes the map context and updates all consumers.
    /// </summary>
    protected override void UpdateAllServices()
    {
      // The context must be refreshed before consumers are updated, or they would be handed the
      // previous storage's values.
      UpdateMapContext();
      base.UpdateAllServices();
    }

    /// <summary>
    /// Updates the Extractor and MapContext properties of the specified IMapDataConsumer.
    /// </summary>
    /// <param name="consumer"></param>
    protected override void UpdateService(IMapDataConsumer consumer)
    {
      try
      {
        // If UpdateMapContext found no storage these fields are null and the consumer is given
        // null for both.
        consumer.Extractor = (null == _currentExtractor) ? null : _currentExtractor.Value;
        consumer.MapContext = (null == _currentMapContext) ? null : _currentMapContext.Value;
      }
      catch (Exception ex)
      {
        Logger.Error(ex.Message, ex);
      }
    }

    /// <summary>
    /// Creates a new MapContext.
    /// </summary>
    private void UpdateMapContext()
    {
      if ((null == _storageManager) ||
          (null == _storageManager.MapAccess) ||
          (null == _storageManager.MapAccess.Storage))
      {
        // Without storage, both are cleared rather than kept, so consumers never receive a context
        // from a storage that is gone.
        _currentMapContext = null;
        _currentExtractor = null;
      }
      else
      {
        // A Lazy that has not been read yet still resolves against the current storage, so it is
        // kept; only one already evaluated is replaced, which forces a fresh read.
        if ((null == _currentMapContext) ||
            _currentMapContext.IsValueCreated)
        {
          _currentMapContext = new Lazy<MapContext>(() =>
                                                      {
                                                        return _storageManager.MapAccess.MapContext;
                                                      });
        }

        if((null == _currentExtractor) ||

          _currentExtractor.IsValueCreated)
        {
          _currentExtractor = new Lazy<IMapDataExtractor>(() =>
                                                          {
                                                            return
                                                              _storageManager
                                                                .MapAccess.DataExtractor;
                                                          });
        }
      }
    }

    /// <summary>
    /// Listens for the <see cref="IStorageManager.StorageChanged"/> event.
    /// </summary>
    private void WhenStorageChanges(object sender, EventArgs e)
    {
      // Each storage change re-creates the lazies and pushes them to every consumer.
      UpdateAllServices();
    }
  }
}
