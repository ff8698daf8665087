 /*
  * Wraps a map storage that raises change events, so that frequent per-plot reads are answered
  * from in-memory caches. These reads are trait data, identifier data, plots, quick notes,
  * sequence numbers, settings and several yes/no data checks. All writes and every other read pass
  * straight through to the wrapped storage. Each cache is built in InitializeCaches with a loader
  * lambda that calls the wrapped storage, so a cached read and a pass-through read share one
  * source. Cached entries stay current only because the constructor subscribes handlers to the
  * storage's change events, and those handlers drop whatever entries a save or delete makes stale.
  * Dispose removes the handlers before disposing the storage.
  */
 using System;
 using System.Collections.Generic;
 using System.Linq;
 using ELBELIA.Alta.Map;
 using JS.Common.Caching;
 using ELBELIA.Alta.Navigation;
 using ELBELIA.Devices;
 
 namespace ELBELIA.Alta.Storage.Map
 {
   /// <summary>
   /// Implements IMapStorage by delegation. Only the members that read through a cache differ from
   /// a plain pass-through; every Save, Delete and Set call goes to _storage, and the cache is then
   /// kept coherent by the event handlers below.
   /// </summary>
   public class CachedMapStorage : IMapStorage
   {
     /// <summary>
     /// The notification decorator type is required, not just IMapStorage, because the events
     /// subscribed in AttachStorageNotifications are what invalidate the caches.
     /// </summary>
     private readonly MapStorageNotificationDecorator _storage;
     /// <summary>
     /// Keyed per plot; answers HasAnyData and is cleared for a plot whenever that plot's trait
     /// data, quick note or the plot itself changes.
     /// </summary>
     private ConcurrentLruCache<PlotKey, bool> _hasAnyDataCache;
     private ConcurrentLruCache<PlotKey, bool> _hasCustomTraitDataCache;
     /// <summary>
     /// The key pairs a plot with a repetitive id, and a null id is its own entry, used by the
     /// single-argument HasAnyGrainGageData. Invalidation for a plot matches on the plot part only,
     /// so every repetitive id of that plot is dropped together.
     /// </summary>
     private ConcurrentLruCache<KeyValuePair<PlotKey, DateTime?>, bool> _hasGrainGageDataCache;
     private ConcurrentLruCache<PlotKey, bool> _hasQuickNoteCache;
     /// <summary>
     /// Keyed by setting name; only the SettingChanged handler removes single entries from it.
     /// </summary>
     private ConcurrentLruCache<string, bool> _hasSettingCache;
     private ConcurrentLruCache<IdentifierDataKey, IdentifierData> _identifierDataCache;
     /// <summary>
     /// Value is nullable, so a cached null records that the storage had no sequence number for
     /// that plot and order.
     /// </summary>
     private ConcurrentLruCache<KeyValuePair<PlotKey, NavigationOrder>, int?> _sequenceNumberCache;
     private ConcurrentLruCache<PlotKey, Plot> _plotCache;
     private ConcurrentLruCache<PlotKey, string> _quickNoteCache;
     private ConcurrentLruCache<TraitDataKey, TraitData> _traitDataCache;
 
     /// <summary>
     /// Subscribes to the storage events first and then builds the caches. Both steps must finish
     /// before the instance is used, because the handlers and the cached reads all touch the cache
     /// fields.
     /// </summary>
     public CachedMapStorage(MapStorageNotificationDecorator storage)
     {
       if (storage == null)
       {
         throw new ArgumentNullException("storage");
       }
 
       _storage = storage;
 
       AttachStorageNotifications();
       InitializeCaches();
     }
 
     public void BeginTransaction()
     {
       _storage.BeginTransaction();
     }
 
     /// <summary>
     /// Empties the entity caches and the yes/no caches listed here. _hasSettingCache is not
     /// touched, so its entries remain until a SettingChanged event removes them by name.
     /// </summary>
     public void ClearCaches()
     {
       _traitDataCache.InvalidateAll();
       _identifierDataCache.InvalidateAll();
       _plotCache.InvalidateAll();
       _quickNoteCache.InvalidateAll();
 
       _hasAnyDataCache.InvalidateAll();
       _hasGrainGageDataCache.InvalidateAll();
       _hasCustomTraitDataCache.InvalidateAll();
       _sequenceNumberCache.InvalidateAll();
       _hasQuickNoteCache.InvalidateAll();
     }
 
     public void ClearCollectionInfo()
     {
       _storage.ClearCollectionInfo();
     }
 
     public void CommitTransaction()
     {
       _storage.CommitTransaction();
     }
 
     public void Compact()
     {
       _storage.Compact();
     }
 
     public void DeleteIdentifier(string identifierName)
     {
       _storage.DeleteIdentifier(identifierName);
     }
 
     public void DeleteIdentifierData(IdentifierDataKey identifierDataKey)
     {
       _storage.DeleteIdentifierData(identifierDataKey);
     }
 
     public void DeleteLicense()
     {
       _storage.DeleteLicense();
     }
 
     public void DeletePlot(PlotKey plotKey)
     {
       _storage.DeletePlot(plotKey);
     }
 
     public void DeleteQuickNote(PlotKey plotKey)
     {
       _storage.DeleteQuickNote(plotKey);
     }
 
     public void DeleteSetting(string name)
     {
       _storage.DeleteSetting(name);
     }
 
     public void DeleteSubMapInfo(string name)
     {
       _storage.DeleteSubMapInfo(name);
     }
 
     public void DeleteTemplate(string templateName)
     {
       _storage.DeleteTemplate(templateName);
     }
 
     public void DeleteTrait(string traitName)
     {
       _storage.DeleteTrait(traitName);
     }
 
     public void DeleteTraitData(TraitDataKey traitDataKey)
     {
       _storage.DeleteTraitData(traitDataKey);
     }
 
     /// <summary>
     /// Handlers are detached before the storage is disposed, so that no event raised during
     /// disposal reaches this wrapper's caches.
     /// </summary>
     public void Dispose()
     {
       DetachStorageNotifications();
       _storage.Dispose();
     }
 
     public IList<PlotKey> FindPlotsByStringIdentifier(string identifierName, string filterValue, StringFilterComparison comparison)
     {
       return _storage.FindPlotsByStringIdentifier(identifierName, filterValue, comparison);
     }
 
     public GrainGageData GetAllGrainGageData(PlotKey plotKey)
     {
       return _storage.GetAllGrainGageData(plotKey);
     }
 
     public IList<Identifier> GetAllIdentifiers()
     {
       return _storage.GetAllIdentifiers();
     }
 
     public IList<SubMapInfo> GetAllSubMapInfo()
     {
       return _storage.GetAllSubMapInfo();
     }
 
     public IList<Template> GetAllTemplates()
     {
       return _storage.GetAllTemplates();
     }
 
     public IList<Trait> GetAllTraits()
     {
       return _storage.GetAllTraits();
     }
 
     public CollectionMode? GetCurrentCollectionMode()
     {
       return _storage.GetCurrentCollectionMode();
     }
 
     public string GetCurrentMoistureCurveName()
     {
       return _storage.GetCurrentMoistureCurveName();
     }
 
     public Template GetCurrentTemplate()
     {
       return _storage.GetCurrentTemplate();
     }
 
     public int? GetCycleCount(PlotKey plotKey)
     {
       return _storage.GetCycleCount(plotKey);
     }
 
     public Dictionary<int, IList<TraitData>> GetCycleDataForPlot(PlotKey plotKey)
     {
       return _storage.GetCycleDataForPlot(plotKey);
     }
 
     public IList<TraitData> GetCycleDataForPlot(PlotKey plotKey, int cycle)
     {
       return _storage.GetCycleDataForPlot(plotKey, cycle);
     }
 
     public TraitData GetCycleDataForPlot(TraitDataKey traitDataKey, int cycle)
     {
       return _storage.GetCycleDataForPlot(traitDataKey, cycle);
     }
 
     public Dictionary<int, TraitData> GetCycleDataForPlot(TraitDataKey traitDataKey)
     {
       return _storage.GetCycleDataForPlot(traitDataKey);
     }
 
     public int? GetFlushCount(PlotKey plotKey)
     {
       return _storage.GetFlushCount(plotKey);
     }
 
     public Identifier GetIdentifier(string identifierName)
     {
       return _storage.GetIdentifier(identifierName);
     }
 
     /// <summary>
     /// Served from the identifier cache. On a miss the loader calls _storage.GetIdentifierData,
     /// and the entry stays until an identifier-data change, an identifier deletion or a plot
     /// deletion removes it.
     /// </summary>
     public IdentifierData GetIdentifierData(IdentifierDataKey identifierDataKey)
     {
       return _identifierDataCache.Get(identifierDataKey);
     }
 
     /// <summary>
     /// Not cached: the whole list for a plot is read from storage on every call, even when single
     /// entries sit in the identifier cache.
     /// </summary>
     public IList<IdentifierData> GetIdentifierDataForPlot(PlotKey plotKey)
     {
       return _storage.GetIdentifierDataForPlot(plotKey);
     }
 
     public int GetLastSequenceNumber(NavigationOrder navigationOrder)
     {
       return _storage.GetLastSequenceNumber(navigationOrder);
     }
 
     public AltaLicense GetLicense()
     {
       return _storage.GetLicense();
     }
 
     public MapInfo GetMapInfo()
     {
       return _storage.GetMapInfo();
     }
 
     /// <summary>
     /// Reads the trait named "Moisture" through the trait-data cache, so it shares entries with
     /// GetTraitData for the same key. It yields null both when no data exists and when the data
     /// has no decimal value.
     /// </summary>
     public double? GetMoistureData(PlotKey plotKey, DateTime? repetitiveId)
     {
       var data = _traitDataCache.Get(new TraitDataKey("Moisture", repetitiveId, plotKey));
       return data != null && data.DecimalValue != null ? data.DecimalValue : null;
     }
 
     /// <summary>
     /// Same as the overload above, but the key is built without a repetitive id, so it addresses a
     /// different cache entry from a call that passes one.
     /// </summary>
     public double? GetMoistureData(PlotKey plotKey)
     {
       var data = _traitDataCache.Get(new TraitDataKey("Moisture", plotKey));
       return data != null && data.DecimalValue != null ? data.DecimalValue : null;
     }
 
     public int? GetObserverForPlot(PlotKey plotKey)
     {
       return _storage.GetObserverForPlot(plotKey);
     }
 
     /// <summary>
     /// A plot the storage does not have can be cached as null. InvalidatePlotIfNull drops such an
     /// entry when data for that plot key later changes, so a plot added afterwards is read again
     /// rather than staying null.
     /// </summary>
     public Plot GetPlot(PlotKey plotKey)
     {
       return _plotCache.Get(plotKey);
     }
 
     /// <summary>
     /// Lookups by sequence number bypass _plotCache, so the returned plot is always read fresh
     /// from storage.
     /// </summary>
     public Plot GetPlot(int sequenceNumber, NavigationOrder navigationOrder)
     {
       return _storage.GetPlot(sequenceNumber, navigationOrder);
     }
 
     public PlotKey GetPlotKey(int sequenceNumber, NavigationOrder navigationOrder)
     {
       return _storage.GetPlotKey(sequenceNumber, navigationOrder);
     }
 
     public IList<PlotKey> GetPlotsInSequenceOrder(NavigationOrder navigationOrder)
     {
       return _storage.GetPlotsInSequenceOrder(navigationOrder);
     }
 
     /// <summary>
     /// A note's text and its existence are cached separately (_quickNoteCache and
     /// _hasQuickNoteCache). The quick-note handler clears both for the plot.
     /// </summary>
     public string GetQuickNote(PlotKey plotKey)
     {
       return _quickNoteCache.Get(plotKey);
     }
 
     public IList<DateTime> GetRepetitiveIds(string repetitiveTraitName, bool includeToday)
     {
       return _storage.GetRepetitiveIds(repetitiveTraitName, includeToday);
     }
 
     /// <summary>
     /// The pair key means the same plot has independent entries per navigation order. For example,
     /// plot P under two orders occupies two slots, and a change under one order leaves the other
     /// cached.
     /// </summary>
     public int? GetSequenceNumber(PlotKey key, NavigationOrder navigationOrder)
     {
       return _sequenceNumberCache.Get(new KeyValuePair<PlotKey, NavigationOrder>(key, navigationOrder));
     }
 
     public IList<int> GetSequenceNumbersForSubMap(SubMapInfo submapInfo, NavigationOrder navigationOrder)
     {
       return _storage.GetSequenceNumbersForSubMap(submapInfo, navigationOrder);
     }
 
     public T GetSetting<T>(string name, Func<string, T> converter)
     {
       return _storage.GetSetting(name, converter);
     }
 
     public SubMapInfo GetSubMapInfo(string subMapName)
     {
       return _storage.GetSubMapInfo(subMapName);
     }
 
     public Template GetTemplate(string templateName)
     {
       return _storage.GetTemplate(templateName);
     }
 
     /// <summary>
     /// Same pattern as GetMoistureData, using the trait name "TestWeight". A stored value with no
     /// decimal part comes back as null.
     /// </summary>
     public double? GetTestWeightData(PlotKey plotKey, DateTime? repetitiveId)
     {
       var data = _traitDataCache.Get(new TraitDataKey("TestWeight", repetitiveId, plotKey));
       return data != null && data.DecimalValue != null ? data.DecimalValue : null;
     }
 
     public double? GetTestWeightData(PlotKey plotKey)
     {
       var data = _traitDataCache.Get(new TraitDataKey("TestWeight", plotKey));
       return data != null && data.DecimalValue != null ? data.DecimalValue : null;
     }
 
     public Trait GetTrait(string traitName)
     {
       return _storage.GetTrait(traitName);
     }
 
     /// <summary>
     /// Goes through the trait-data cache. The cycle-number overload below reads storage directly,
     /// so cycle-level data is never cached here.
     /// </summary>
     public TraitData GetTraitData(TraitDataKey traitDataKey)
     {
       return _traitDataCache.Get(traitDataKey);
     }
 
     public TraitData GetTraitData(TraitDataKey traitDataKey, int cycleNumber)
     {
       return _storage.GetTraitData(traitDataKey, cycleNumber);
     }
 
     public IList<TraitData> GetTraitDataForPlot(PlotKey plotKey)
     {
       return _storage.GetTraitDataForPlot(plotKey);
     }
 
     /// <summary>
     /// Returns the same list as GetAllTraits, since both call _storage.GetAllTraits.
     /// </summary>
     public IList<Trait> GetTraits()
     {
       return _storage.GetAllTraits();
     }
 
     public IList<TraitData> GetUnExportedTraitData()
     {
       return _storage.GetUnExportedTraitData();
     }
 
     public IList<TraitData> GetUnExportedTraitDataForPlot(PlotKey plotKey)
     {
       return _storage.GetUnExportedTraitDataForPlot(plotKey);
     }
 
     /// <summary>
     /// Same pattern as GetMoistureData, using the trait name "Weight".
     /// </summary>
     public double? GetWeightData(PlotKey plotKey, DateTime? repetitiveId)
     {
       var data = _traitDataCache.Get(new TraitDataKey("Weight", repetitiveId, plotKey));
       return data != null && data.DecimalValue != null ? data.DecimalValue : null;
     }
 
     public double? GetWeightData(PlotKey plotKey)
     {
       var data = _traitDataCache.Get(new TraitDataKey("Weight", plotKey));
       return data != null && data.DecimalValue != null ? data.DecimalValue : null;
     }
 
     public bool HasAllGrainGageData(PlotKey plotKey)
     {
       return _storage.HasAllGrainGageData(plotKey);
     }
 
     public bool HasAllGrainGageData(PlotKey plotKey, DateTime? repetitiveId)
     {
       return _storage.HasAllGrainGageData(plotKey, repetitiveId);
     }
 
     /// <summary>
     /// Cached per plot. Any trait-data change, quick-note change or deletion of that plot clears
     /// it, and deleting a trait clears it for all plots.
     /// </summary>
     public bool HasAnyData(PlotKey plotKey)
     {
       return _hasAnyDataCache.Get(plotKey);
     }
 
     /// <summary>
     /// Passes a null repetitive id as the second half of the key, so this shares its cache entry
     /// with HasAnyGrainGageData(plotKey, null).
     /// </summary>
     public bool HasAnyGrainGageData(PlotKey plotKey)
     {
       return _hasGrainGageDataCache.Get(new KeyValuePair<PlotKey, DateTime?>(plotKey, null));
     }
 
     public bool HasAnyGrainGageData(PlotKey plotKey, DateTime? repetitiveId)
     {
       return _hasGrainGageDataCache.Get(new KeyValuePair<PlotKey, DateTime?>(plotKey, repetitiveId));
     }
 
     /// <summary>
     /// The overload with a repetitive id is not cached; only the plot-only check below uses
     /// _hasCustomTraitDataCache.
     /// </summary>
     public bool HasCustomTraitData(PlotKey plotKey, DateTime? repetitiveId)
     {
       return _storage.HasCustomTraitData(plotKey, repetitiveId);
     }
 
     public bool HasCustomTraitData(PlotKey plotKey)
     {
       return _hasCustomTraitDataCache.Get(plotKey);
     }
 
     public bool HasDataForAllTraits(PlotKey plotKey, DateTime? repetitiveId, params string[] traits)
     {
       return _storage.HasDataForAllTraits(plotKey, repetitiveId, traits);
     }
 
     public bool HasDataForAllTraits(PlotKey plotKey, params string[] traits)
     {
       return _storage.HasDataForAllTraits(plotKey, traits);
     }
 
     public bool HasDataForAnyTrait(PlotKey plotKey, DateTime? repetitiveId, params string[] traits)
     {
       return _storage.HasDataForAnyTrait(plotKey, repetitiveId, traits);
     }
 
     public bool HasDataForAnyTrait(PlotKey plotKey, params string[] traits)
     {
       return _storage.HasDataForAnyTrait(plotKey, traits);
     }
 
     public bool HasDataForTraitsOtherThan(PlotKey plotKey, DateTime? repetitiveId, params string[] traits)
     {
       return _storage.HasDataForTraitsOtherThan(plotKey, repetitiveId, traits);
     }
 
     public bool HasDataForTraitsOtherThan(PlotKey plotKey, params string[] traits)
     {
       return _storage.HasDataForTraitsOtherThan(plotKey, traits);
     }
 
     public bool HasMoistureData(PlotKey plotKey)
     {
       return _storage.HasMoistureData(plotKey);
     }
 
     public bool HasMoistureData(PlotKey plotKey, DateTime? repetitiveId)
     {
       return _storage.HasMoistureData(plotKey, repetitiveId);
     }
 
     public bool HasQuickNote(PlotKey plotKey)
     {
       return _hasQuickNoteCache.Get(plotKey);
     }
 
     /// <summary>
     /// Cached per setting name. A SaveSetting or DeleteSetting call keeps this current only
     /// through the SettingChanged event the storage raises.
     /// </summary>
     public bool HasSetting(string name)
     {
       return _hasSettingCache.Get(name);
     }
 
     public bool HasTestWeightData(PlotKey plotKey, DateTime? repetitiveId)
     {
       return _storage.HasTestWeightData(plotKey, repetitiveId);
     }
 
     /// <summary>
     /// Delegates with a null repetitive id, so both overloads reach storage and neither is cached.
     /// </summary>
     public bool HasTestWeightData(PlotKey plotKey)
     {
       return HasTestWeightData(plotKey, null);
     }
 
     public bool HasWeightData(PlotKey plotKey)
     {
       return _storage.HasWeightData(plotKey);
     }
 
     public bool HasWeightData(PlotKey plotKey, DateTime? repetitiveId)
     {
       return _storage.HasWeightData(plotKey, repetitiveId);
     }
 
     public void IncrementCycleCount(Plot plot, bool flush)
     {
       _storage.IncrementCycleCount(plot, flush);
     }
 
     public void MarkTraitDataAsExported(TraitDataKey traitDataKey)
     {
       _storage.MarkTraitDataAsExported(traitDataKey);
     }
 
     public void Open()
     {
       _storage.Open();
     }
 
     public void SaveCycleData(string value, TraitDataKey traitDataKey, int cycle)
     {
       _storage.SaveCycleData(value, traitDataKey, cycle);
     }
 
     public void SaveCycleData(DateTime value, TraitDataKey traitDataKey, int cycle)
     {
       _storage.SaveCycleData(value, traitDataKey, cycle);
     }
 
     public void SaveCycleData(double value, TraitDataKey traitDataKey, int cycle)
     {
       _storage.SaveCycleData(value, traitDataKey, cycle);
     }
 
     public void SaveCycleData(int value, TraitDataKey traitDataKey, int cycle)
     {
       _storage.SaveCycleData(value, traitDataKey, cycle);
     }

     public void SaveSubCycleData(double value, TraitDataKey traitDataKey, int cycle, int subCycle)
     {
       _storage.SaveSubCycleData(value, traitDataKey, cycle, subCycle);
     }
 
     public void SaveIdentifier(Identifier identifier)
     {
       _storage.SaveIdentifier(identifier);
     }
 
     public void SaveIdentifierData(string identifierName, Dictionary<PlotKey, string> values, Action progressHandler)
     {
       _storage.SaveIdentifierData(identifierName, values, progressHandler);
     }
 
     public void SaveIdentifierData(string value, IdentifierDataKey identifierDataKey)
     {
       _storage.SaveIdentifierData(value, identifierDataKey);
     }
 
     public void SaveIdentifierData(DateTime value, IdentifierDataKey identifierDataKey)
     {
       _storage.SaveIdentifierData(value, identifierDataKey);
     }
 
     public void SaveIdentifierData(double value, IdentifierDataKey identifierDataKey)
     {
       _storage.SaveIdentifierData(value, identifierDataKey);
     }
 
     public void SaveIdentifierData(int value, IdentifierDataKey identifierDataKey)
     {
       _storage.SaveIdentifierData(value, identifierDataKey);
     }
 
     public void SaveMoistureData(double value, PlotKey plotKey)
     {
       _storage.SaveMoistureData(value, plotKey);
     }
 
     public void SaveMoistureData(double value, PlotKey plotKey, DateTime? repetitiveId)
     {
       _storage.SaveMoistureData(value, plotKey, repetitiveId);
     }
 
     public void SavePlot(Plot plot)
     {
       _storage.SavePlot(plot);
     }
 
     /// <summary>
     /// Materializes the sequence once. An array is reused as is, and any other enumerable is
     /// copied with ToArray, so a lazy sequence is not enumerated again downstream.
     /// </summary>
     public void SavePlots(IEnumerable<Plot> plots, Action progressHandler)
     {
       var plotsArray = plots as Plot[] ?? plots.ToArray();
       _storage.SavePlots(plotsArray, progressHandler);
     }
 
     public void SaveQuickNote(string note, PlotKey plotKey)
     {
       _storage.SaveQuickNote(note, plotKey);
     }
 
     public void SaveSetting(string name, string value)
     {
       _storage.SaveSetting(name, value);
     }
 
     public void SaveSubMapInfo(SubMapInfo subMapInfo)
     {
       _storage.SaveSubMapInfo(subMapInfo);
     }
 
     public void SaveTemplate(Template template)
     {
       _storage.SaveTemplate(template);
     }
 
     public void SaveTestWeightData(double value, PlotKey plotKey)
     {
       _storage.SaveTestWeightData(value, plotKey);
     }
 
     public void SaveTestWeightData(double value, PlotKey plotKey, DateTime? repetitiveId)
     {
       _storage.SaveTestWeightData(value, plotKey, repetitiveId);
     }
 
     public void SaveTrait(Trait trait)
     {
       _storage.SaveTrait(trait);
     }
 
     public void SaveTraitData(string value, TraitDataKey traitDataKey)
     {
       _storage.SaveTraitData(value, traitDataKey);
     }
 
     public void SaveTraitData(DateTime value, TraitDataKey traitDataKey)
     {
       _storage.SaveTraitData(value, traitDataKey);
     }
 
     public void SaveTraitData(double value, TraitDataKey traitDataKey)
     {
       _storage.SaveTraitData(value, traitDataKey);
     }
 
     public void SaveTraitData(int value, TraitDataKey traitDataKey)
     {
       _storage.SaveTraitData(value, traitDataKey);
     }
 
     public void SaveWeightData(double value, PlotKey plotKey)
     {
       _storage.SaveWeightData(value, plotKey);
     }
 
     public void SaveWeightData(double value, PlotKey plotKey, DateTime? repetitiveId)
     {
       _storage.SaveWeightData(value, plotKey, repetitiveId);
     }
 
     public void SetCurrentCollectionMode(CollectionMode? collectionMode)
     {
       _storage.SetCurrentCollectionMode(collectionMode);
     }
 
     public void SetCurrentCollectionMode(CollectionMode collectionMode)
     {
       _storage.SetCurrentCollectionMode(collectionMode);
     }
 
     public void SetCurrentMoistureCurveName(string moistureCurveName)
     {
       _storage.SetCurrentMoistureCurveName(moistureCurveName);
     }
 
     public void SetCurrentTemplateName(string templateName)
     {
       _storage.SetCurrentTemplateName(templateName);
     }
 
     public void SetLicense(AltaLicense license)
     {
       _storage.SetLicense(license);
     }
 
     public void SetObserverForPlot(Plot plot, int observer)
     {
       _storage.SetObserverForPlot(plot, observer);
     }
 
     /// <summary>
     /// The event raised by the storage also invalidates this entry. The direct invalidation makes
     /// sure the next GetSequenceNumber for this plot and order reads storage again even if no
     /// event arrives.
     /// </summary>
     public void SetSequenceNumber(Plot plot, NavigationOrder navigationOrder)
     {
       _storage.SetSequenceNumber(plot, navigationOrder);
       _sequenceNumberCache.Invalidate(new KeyValuePair<PlotKey, NavigationOrder>(new PlotKey(plot), navigationOrder));
     }
 
     /// <summary>
     /// Calls the same storage method as UpdateMapInfo, so the two members behave identically.
     /// </summary>
     public void UpdateMap(MapInfo mapInfo)
     {
       _storage.UpdateMapInfo(mapInfo);
     }
 
     public void UpdateMapInfo(MapInfo mapInfo)
     {
       _storage.UpdateMapInfo(mapInfo);
     }
 
     public IList<ExecutedNavigationData> GetExecutedNavigations()
     {
       return _storage.GetExecutedNavigations();
     }
 
     public void AddOrUpdateExecutedNavigation(ExecutedNavigationData executedNavigationData)
     {
       _storage.AddOrUpdateExecutedNavigation(executedNavigationData);
     }
 
     /// <summary>
     /// Each handler here must have a matching removal in DetachStorageNotifications. A handler
     /// added without one keeps this wrapper reachable from the storage after Dispose.
     /// </summary>
     private void AttachStorageNotifications()
     {
       _storage.IdentifierDataChanged += WhenIdentifierDataChanges;
       _storage.IdentifierDeleted += WhenIdentifierIsDeleted;
       _storage.PlotDeleted += WhenPlotIsDeleted;
       _storage.PlotSaved += WhenPlotIsSaved;
       _storage.QuickNoteChanged += WhenQuickNotIsChanged;
       _storage.SettingChanged += WhenSettingChanges;
       _storage.TraitDataChanged += WhenTraitDataChanges;
       _storage.TraitDeleted += WhenTraitIsDeleted;
       _storage.SequenceNumberChanged += WhenSequenceNumberChanges;
     }
 
     private void WhenSequenceNumberChanges(object sender, SequenceNumberChangedEventArgs e)
     {
       _sequenceNumberCache.Invalidate(new KeyValuePair<PlotKey, NavigationOrder>(e.PlotKey, e.NavigationOrder));
     }
 
     private void DetachStorageNotifications()
     {
       _storage.IdentifierDataChanged -= WhenIdentifierDataChanges;
       _storage.IdentifierDeleted -= WhenIdentifierIsDeleted;
       _storage.PlotDeleted -= WhenPlotIsDeleted;
       _storage.PlotSaved -= WhenPlotIsSaved;
       _storage.QuickNoteChanged -= WhenQuickNotIsChanged;
       _storage.SettingChanged -= WhenSettingChanges;
       _storage.TraitDataChanged -= WhenTraitDataChanges;
       _storage.TraitDeleted -= WhenTraitIsDeleted;
       _storage.SequenceNumberChanged -= WhenSequenceNumberChanges;
     }
 
     /// <summary>
     /// Each cache receives a loader lambda that calls the wrapped storage for one key, plus a
     /// numeric argument that differs per cache. The sequence-number and grain-gage loaders unpack
     /// their KeyValuePair key into the two arguments the storage method takes.
     /// </summary>
     private void InitializeCaches()
     {
       _traitDataCache = new ConcurrentLruCache<TraitDataKey, TraitData>(key => _storage.GetTraitData(key), 50000);
       _identifierDataCache = new ConcurrentLruCache<IdentifierDataKey, IdentifierData>(key => _storage.GetIdentifierData(key), 10000);
       _plotCache = new ConcurrentLruCache<PlotKey, Plot>(key => _storage.GetPlot(key), 3000);
       _quickNoteCache = new ConcurrentLruCache<PlotKey, string>(key => _storage.GetQuickNote(key), 1000);
       _hasAnyDataCache = new ConcurrentLruCache<PlotKey, bool>(key => _storage.HasAnyData(key), 2000);
       _hasCustomTraitDataCache = new ConcurrentLruCache<PlotKey, bool>(key => _storage.HasCustomTraitData(key), 2000);
       _hasQuickNoteCache = new ConcurrentLruCache<PlotKey, bool>(key => _storage.HasQuickNote(key), 1000);
       _hasGrainGageDataCache = new ConcurrentLruCache<KeyValuePair<PlotKey, DateTime?>, bool>(key => _storage.HasAnyGrainGageData(key.Key, key.Value), 2000);
       // Each plot's sequence number per navigation order; the value can be null.
       _sequenceNumberCache = new ConcurrentLruCache<KeyValuePair<PlotKey, NavigationOrder>, int?>(pair => _storage.GetSequenceNumber(pair.Key, pair.Value), 1000);
       _hasSettingCache = new ConcurrentLruCache<string, bool>(settingName => _storage.HasSetting(settingName), 50);
     }
 
     /// <summary>
     /// Clears the yes/no caches for one plot. The grain-gage cache is keyed by plot plus
     /// repetitive id, so it is cleared with a predicate that matches every entry for the plot.
     /// </summary>
     private void InvalidateHasDataCaches(PlotKey plotKey)
     {
       _hasAnyDataCache.Invalidate(plotKey);
       _hasCustomTraitDataCache.Invalidate(plotKey);
       _hasQuickNoteCache.Invalidate(plotKey);
       _hasGrainGageDataCache.Invalidate(pair => pair.Key == plotKey);
     }
 
     /// <summary>
     /// Used when a change can affect any plot. Every entry of the four per-plot yes/no caches is
     /// dropped, while the entity caches are left alone.
     /// </summary>
     private void InvalidateHasDataCaches()
     {
       _hasAnyDataCache.InvalidateAll();
       _hasCustomTraitDataCache.InvalidateAll();
       _hasGrainGageDataCache.InvalidateAll();
       _hasQuickNoteCache.InvalidateAll();
     }
 
     /// <summary>
     /// Only a cached null is removed. A cached non-null plot stays, because changes to its trait
     /// data, identifier data or quick note do not alter the Plot entry itself; saving the plot
     /// does that through WhenPlotIsSaved.
     /// </summary>
     private void InvalidatePlotIfNull(PlotKey plotKey)
     {
       Plot data;
       // TryGetValue checks the cache only and does not call the loader, so this check never makes
       // a storage read.
       if (_plotCache.TryGetValue(plotKey, out data) && data == null)
       {
         _plotCache.Invalidate(plotKey);
       }
     }
 
     /// <summary>
     /// Drops only the changed identifier-data entry, then clears a cached null plot for the same
     /// plot key.
     /// </summary>
     private void WhenIdentifierDataChanges(object sender, PlotDataChangedEventArgs<IdentifierDataKey> e)
     {
       _identifierDataCache.Invalidate(e.DataKey);
       InvalidatePlotIfNull(e.DataKey.PlotKey);
     }
 
     /// <summary>
     /// Removes every cached identifier value with that identifier name, across all plots, by
     /// predicate.
     /// </summary>
     private void WhenIdentifierIsDeleted(object sender, IdentifierDeletedEventArgs e)
     {
       _identifierDataCache.Invalidate(key => key.IdentifierName == e.IdentifierName);
     }
 
     /// <summary>
     /// Deleting a plot removes everything cached about it. This covers trait and identifier data
     /// by predicate on the key's plot, the note, grain-gage and sequence entries for any
     /// repetitive id or navigation order, the plot itself, and the yes/no checks.
     /// </summary>
     private void WhenPlotIsDeleted(object sender, PlotDeletedEventArgs e)
     {
       var plotKey = e.PlotKey;
       _traitDataCache.Invalidate(key => key.PlotKey == plotKey);
       _identifierDataCache.Invalidate(key => key.PlotKey == plotKey);
       _quickNoteCache.Invalidate(plotKey);
       _hasGrainGageDataCache.Invalidate(pair => pair.Key == plotKey);
       _sequenceNumberCache.Invalidate(pair => pair.Key == plotKey);
       _plotCache.Invalidate(plotKey);
       InvalidateHasDataCaches(plotKey);
     }
 
     /// <summary>
     /// Only the plot entry is dropped. Trait and identifier data for the plot are keyed separately
     /// and stay cached.
     /// </summary>
     private void WhenPlotIsSaved(object sender, PlotSavedEventArgs e)
     {
       _plotCache.Invalidate(e.Plot.Key);
     }
 
     /// <summary>
     /// Clears the note text, its existence flag, any cached null plot, and the plot's other yes/no
     /// checks, since HasAnyData may count a note. _hasQuickNoteCache is cleared here and again
     /// inside InvalidateHasDataCaches.
     /// </summary>
     private void WhenQuickNotIsChanged(object sender, QuickNoteChangedEventArgs e)
     {
       var plotKey = e.PlotKey;
       _quickNoteCache.Invalidate(plotKey);
       _hasQuickNoteCache.Invalidate(plotKey);
       InvalidatePlotIfNull(plotKey);
       InvalidateHasDataCaches(plotKey);
     }
 
     private void WhenSettingChanges(object sender, SettingChangedEventArgs e)
     {
       _hasSettingCache.Invalidate(e.Name);
     }
 
     /// <summary>
     /// A single trait value changed, so only that key is dropped from the trait cache. All yes/no
     /// checks for the plot are cleared, because any of them may now give a different answer.
     /// </summary>
     private void WhenTraitDataChanges(object sender, PlotDataChangedEventArgs<TraitDataKey> e)
     {
       _traitDataCache.Invalidate(e.DataKey);
       InvalidatePlotIfNull(e.DataKey.PlotKey);
       InvalidateHasDataCaches(e.DataKey.PlotKey);
     }
 
     /// <summary>
     /// A trait deletion can remove data from any plot. Its cached values are dropped by trait
     /// name, and every yes/no cache is emptied for all plots.
     /// </summary>
     private void WhenTraitIsDeleted(object sender, TraitDeletedEventArgs e)
     {
       _traitDataCache.Invalidate(key => key.TraitName == e.TraitName);
       InvalidateHasDataCaches();
     }
   }
 }
