/*
 * Wraps one IMapStorage in a MapStorageNotificationDecorator and builds every other view on top of
 * that decorator. A cache sits over the decorator, and two geo adapters wrap the decorator and the
 * cache respectively, so writes through either Storage or CachedStorage reach the same decorator.
 * Every public event forwards its add and remove straight to the decorator. The constructor reads
 * the map info to build MapContext, attaches a sub-map when a name is given, and creates the
 * display converter. A "fake" instance skips reading map info and hooking disposal, starts out
 * disposed, and gets a placeholder context.
 */
using System;
using System.Threading.Tasks;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.System;
namespace ELBELIA.Alta.Storage.Map
{
    public sealed class MapStorageAccess : IMapStorageAccess, IDisposable
    {
        private readonly CachedMapStorage _cachedStorage;
        private readonly MapDataExtractor _extractor;
        private readonly MapStorageNotificationDecorator _storage;
        /// <summary>
        /// _geoStorage wraps the uncached decorator, while _geoCachedStorage wraps the cache. Both
        /// also receive the original storage.
        /// </summary>
        private readonly GeoMapStorageAdapter _geoStorage;
        private readonly GeoMapStorageAdapter _geoCachedStorage;
        public MapStorageAccess(IMapStorage storage)
            : this(storage, string.Empty, false)
        {
        }

        /// <summary>
        /// Opens the access over a project's store (a map file's <see cref="GeoMapStorageAdapter"/>), with the
        /// sub-map attached unless it is <see cref="SubMapIdentifier.None"/>.
        /// </summary>
        public static Task<MapStorageAccess> Create(IGeoMapStorage storage, SystemMapInfo systemMapInfo, SubMapIdentifier subMapIdentifier)
        {
            if (storage == null) throw new ArgumentNullException(nameof(storage));
            // Construction is synchronous and is wrapped with Task.FromResult. A null
            // subMapIdentifier gives a null sub-map name, so no sub-map is attached.
            return Task.FromResult(new MapStorageAccess(storage.AsMapStorage(), subMapIdentifier?.Value, false, systemMapInfo, storage.MapProjectIdentifier));
        }
        public bool IsDisposed { get; private set; }
        /// <summary>
        /// This is simply the negation of IsDisposed, so a fake instance reports itself as not
        /// loaded from the moment it is built.
        /// </summary>
        public bool IsLoaded => !IsDisposed;
        public MapStorageAccess(IMapStorage storage, string subMapName, bool fake = false)
            : this(storage, subMapName, fake, null, null)
        {
        }

        private MapStorageAccess(IMapStorage storage, string subMapName, bool fake, SystemMapInfo systemMapInfo, MapProjectIdentifier mapProjectIdentifier)
        {
            if (storage == null) throw new ArgumentNullException("storage");
            // A fake instance begins disposed, so a later Dispose call returns at once.
            IsDisposed = fake;
            _storage = new MapStorageNotificationDecorator(storage, this);
            _cachedStorage = new CachedMapStorage(_storage);
            _geoStorage = new GeoMapStorageAdapter(_storage, mapProjectIdentifier, storage);
            _geoCachedStorage = new GeoMapStorageAdapter(_cachedStorage, mapProjectIdentifier, storage);
            _extractor = new MapDataExtractor(this, !fake);
            MapInfo mapInfo = null;
            SubMapInfo subMapInfo = null;
            if (!fake)
            {
                // When the underlying storage disposes, this access disposes itself as well. The
                // subscription is removed again in Dispose.
                _storage.Disposed += WhenStorageDisposes;
                mapInfo = _storage.GetMapInfo();
            }
            // When mapInfo is null (always true for a fake instance), the context falls back to a
            // 10x10 RangeRow map named "Fake Map". That fallback does not carry systemMapInfo.
            MapContext = mapInfo != null ? new MapProjectContext(mapInfo.Name, mapInfo.MapSize, mapInfo.MapType, systemMapInfo) : new MapProjectContext("Fake Map", new MapSize(10, 10), MapType.RangeRow);
            if (MapContext != null && !string.IsNullOrEmpty(subMapName))
            {
                // The sub-map is read from storage whenever a name is given, including for a fake
                // instance.
                subMapInfo = _storage.GetSubMapInfo(subMapName);
                MapContext.AttachSubmap(subMapInfo);
            }
            // The converter receives null mapInfo for a fake instance and null subMapInfo when no
            // sub-map was named.
            PlotDisplayConverter = new PhysicalToDisplayConverter(mapInfo, subMapInfo);
        }
        private void WhenStorageDisposes(object sender, EventArgs e)
        {
            Dispose();
        }
        /// <summary>
        /// Handlers attach to the decorator's event, so they fire when the storage disposes.
        /// Calling Dispose on this class raises nothing.
        /// </summary>
        public event EventHandler Disposed
        {
            add { _storage.Disposed += value; }
            remove { _storage.Disposed -= value; }
        }
        public event EventHandler<PlotDataChangedEventArgs<IdentifierDataKey>> IdentifierDataChanged
        {
            add { _storage.IdentifierDataChanged += value; }
            remove { _storage.IdentifierDataChanged -= value; }
        }
        public event EventHandler<IdentifierDeletedEventArgs> IdentifierDeleted
        {
            add { _storage.IdentifierDeleted += value; }
            remove { _storage.IdentifierDeleted -= value; }
        }
        public event EventHandler<IdentifierSavedEventArgs> IdentifierSaved
        {
            add { _storage.IdentifierSaved += value; }
            remove { _storage.IdentifierSaved -= value; }
        }
        public event EventHandler<MapInfoUpdatedEventArgs> MapInfoUpdated
        {
            add { _storage.MapInfoUpdated += value; }
            remove { _storage.MapInfoUpdated -= value; }
        }
        public event EventHandler<PlotDeletedEventArgs> PlotDeleted
        {
            add { _storage.PlotDeleted += value; }
            remove { _storage.PlotDeleted -= value; }
        }
        public event EventHandler<PlotSavedEventArgs> PlotSaved
        {
            add { _storage.PlotSaved += value; }
            remove { _storage.PlotSaved -= value; }
        }
        public event EventHandler<QuickNoteChangedEventArgs> QuickNoteChanged
        {
            add { _storage.QuickNoteChanged += value; }
            remove { _storage.QuickNoteChanged -= value; }

        }
        public event EventHandler<SettingChangedEventArgs> SettingChanged
        {
            add { _storage.SettingChanged += value; }
            remove { _storage.SettingChanged -= value; }
        }
        public event EventHandler<TemplateChangedEventArgs> TemplateChanged
        {
            add { _storage.TemplateChanged += value; }
            remove { _storage.TemplateChanged -= value; }
        }
        public event EventHandler<PlotDataChangedEventArgs<TraitDataKey>> TraitDataChanged
        {
            add { _storage.TraitDataChanged += value; }
            remove { _storage.TraitDataChanged -= value; }
        }
        public event EventHandler<TraitDeletedEventArgs> TraitDeleted
        {
            add { _storage.TraitDeleted += value; }
            remove { _storage.TraitDeleted -= value; }
        }
        public event EventHandler<SequenceNumberChangedEventArgs> SequenceNumberChanged
        {
            add { _storage.SequenceNumberChanged += value; }
            remove { _storage.SequenceNumberChanged -= value; }
        }

        public event EventHandler<TraitSavedEventArgs> TraitSaved
        {
            add { _storage.TraitSaved += value; }
            remove { _storage.TraitSaved -= value; }
        }
        public IGeoMapStorage CachedStorage { get { return _geoCachedStorage; } }
        public IMapDataExtractor DataExtractor { get { return _extractor; } }
        public MapProjectContext MapContext { get; private set; }
        public PhysicalToDisplayConverter PlotDisplayConverter { get; private set; }
        public IGeoMapStorage Storage { get { return _geoStorage; } }
        public void Dispose()
        {
            // A repeated Dispose is a no-op, which also covers a dispose triggered by
            // WhenStorageDisposes after an explicit one.
            if (IsDisposed) return;
            IsDisposed = true;
            _extractor.Dispose();
            // Only the storage subscription is dropped here; the storage itself is not disposed by
            // this class.
            _storage.Disposed -= WhenStorageDisposes;
        }
    }
}
