namespace ELBELIA.Alta
{
    using System;
    using ELBELIA.Alta.Storage;
    using ELBELIA.Alta.Storage.Map;
    
    /// <summary>
    /// A factory used to open/create maps for Alta using notifications when the requested map is the same as the opened map.
    /// </summary>
    /// <seealso cref="ELBELIA.Alta.Storage.Map.IMapFactory" />
    internal sealed class MapFactoryWrapper : IMapFactory
    {
        #region Fields

        private readonly IStorageManager _storageManager;
        private readonly IMapFactory _innerMapFactory;
        private string _currentStorage;

        #endregion Fields

        #region Constructors

        public MapFactoryWrapper(IStorageManager storageManager, IMapFactory innerMapFactory)
        {
            if (storageManager == null)
            {
                throw new ArgumentNullException("storageManager");
            }
            if (innerMapFactory == null)
            {
                throw new ArgumentNullException("innerMapFactory");
            }

            _storageManager = storageManager;
            _innerMapFactory = innerMapFactory;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Creates the map store the specified path.
        /// </summary>
        /// <param name="mapInfo">The map information.</param>
        /// <param name="file">The path or name of the file to create.</param>
        /// <returns>An instance of <see cref="IMapStorage" />.</returns>
        public IMapStorage CreateMap(ELBELIA.Alta.Map.MapInfo mapInfo, string file)
        {
            var store = _innerMapFactory.CreateMap(mapInfo, file);
            _storageManager.ChangeStorage(store, string.Empty);
            // Remembers the file so that a later OpenMap call for it can reuse the loaded storage.
            _currentStorage = file;

            return _storageManager.MapAccess.Storage.AsMapStorage();
        }

        /// <summary>
        /// Opens the map that is stored in the specified file.
        /// </summary>
        /// <param name="file">The file to open.</param>
        /// <returns>An instance of <see cref="IMapStorage" />.</returns>
        public IMapStorage OpenMap(string file)
        {
            // Reuse happens only for the same path string, while storage is loaded and not
            // disposed, and only when no sub-map is active. Otherwise the map is reopened.
            if (_currentStorage == file && _storageManager.IsStorageLoaded && !_storageManager.MapAccess.IsDisposed)
            {
                if (_storageManager.MapAccess.MapContext?.SubMapInfo == null)
                {
                    return _storageManager.MapAccess.Storage.AsMapStorage();
                }
            }

            var store = _innerMapFactory.OpenMap(file);
            _storageManager.ChangeStorage(store, string.Empty);
            _currentStorage = file;

            return _storageManager.MapAccess.Storage.AsMapStorage();
        }

        /// <summary>
        /// Opens the map that is stored in the specified file.
        /// </summary>
        /// <param name="file">The file to open.</param>
        /// <param name="subMapName"></param>
        /// <returns>An instance of <see cref="IMapStorage" />.</returns>
        public IMapStorage OpenMap(string file, string subMapName)
        {
            if (_currentStorage == file && _storageManager.IsStorageLoaded && !_storageManager.MapAccess.IsDisposed) 
            {
                // Reuses the storage when the requested sub-map is the active one, either directly
                // or through the sub-map context. Any other sub-map causes the file to be
                // reopened.
                if (_storageManager.MapAccess.MapContext.SubMapInfo?.Name == subMapName ||
                    _storageManager.MapAccess.MapContext.SubmapContext?.SubMapInfo?.Name == subMapName)
                {
                    return _storageManager.MapAccess.Storage.AsMapStorage();
                }
            }

            var store = _innerMapFactory.OpenMap(file);
            _storageManager.ChangeStorage(store, subMapName);
            _currentStorage = file;

            return _storageManager.MapAccess.Storage.AsMapStorage();
        }

        #endregion Methods
    }
}
