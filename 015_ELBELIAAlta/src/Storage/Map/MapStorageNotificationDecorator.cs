/*
 * Wraps another map store and passes each call through to it, then raises a matching event after
 * writes that change plots, plot data, identifiers, traits, templates, settings, quick notes, map
 * info or sequence numbers. Reads go straight through and raise nothing. Some writes also raise
 * nothing: transactions, sub-map info, template deletes, cycle data, license, collection mode,
 * moisture curve, current template and observer. An event fires only once the inner call has
 * returned, so a write that throws raises nothing. The event-argument classes that carry the keys
 * of what changed follow the decorator.
 */
using System;
using System.Collections.Generic;
using ELBELIA.Alta.Map;
using ELBELIA.Devices;
using ELBELIA.Alta.Navigation;
using System.Linq;

namespace ELBELIA.Alta.Storage.Map {
    /// <summary>
    /// Handlers run on the caller's thread as part of the write call. A handler that throws passes
    /// its exception back to the caller after the inner store has already been changed.
    /// </summary>
    public class MapStorageNotificationDecorator : IMapStorage, IMapSettingStore {

        #region Constructors

        /// <summary>
        /// Only the inner store is checked for null. A null mapStorageAccess is accepted and is
        /// later returned as is by StorageAccess.
        /// </summary>
        public MapStorageNotificationDecorator(IMapStorage storage, IMapStorageAccess mapStorageAccess) {
            if ( storage == null ) {
                throw new ArgumentNullException("storage");
            }

            _storage = storage;
            _storageAccess = mapStorageAccess;
        }

        #endregion Constructors

        #region Public Events

        /// <summary>
        /// Raised only by SetSequenceNumber, with the plot's key and the navigation order that was
        /// changed.
        /// </summary>
        public event EventHandler<SequenceNumberChangedEventArgs> SequenceNumberChanged;

        /// <summary>
        /// Raised by Dispose after the inner store has been disposed, so handlers must not read
        /// from this object.
        /// </summary>
        public event EventHandler Disposed;

        /// <summary>
        /// Raised once per changed key. The bulk SaveIdentifierData raises it once for each
        /// dictionary entry, not once for the whole batch.
        /// </summary>
        public event EventHandler<PlotDataChangedEventArgs<IdentifierDataKey>> IdentifierDataChanged;

        public event EventHandler<IdentifierDeletedEventArgs> IdentifierDeleted;

        /// <summary>
        /// Carries the Identifier object the caller passed in, not a copy read back from storage.
        /// </summary>
        public event EventHandler<IdentifierSavedEventArgs> IdentifierSaved;

        public event EventHandler<MapInfoUpdatedEventArgs> MapInfoUpdated;

        public event EventHandler<PlotDeletedEventArgs> PlotDeleted;

        /// <summary>
        /// Raised by SavePlot, by SavePlots once per plot, and by IncrementCycleCount.
        /// </summary>
        public event EventHandler<PlotSavedEventArgs> PlotSaved;

        /// <summary>
        /// Shared by the save and delete paths. A delete sends a null note, and a save sends the
        /// new note text.
        /// </summary>
        public event EventHandler<QuickNoteChangedEventArgs> QuickNoteChanged;

        /// <summary>
        /// Carries only the setting name. Handlers must read the value back with GetSetting, or use
        /// HasSetting to tell a save from a delete.
        /// </summary>
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        /// <summary>
        /// Raised only by SaveTemplate. DeleteTemplate raises no event.
        /// </summary>
        public event EventHandler<TemplateChangedEventArgs> TemplateChanged;

        /// <summary>
        /// Raised by trait data saves, deletes and export marks. It is also raised by the moisture,
        /// weight and test weight saves, which build their key from a fixed trait name.
        /// </summary>
        public event EventHandler<PlotDataChangedEventArgs<TraitDataKey>> TraitDataChanged;

        public event EventHandler<TraitDeletedEventArgs> TraitDeleted;

        public event EventHandler<TraitSavedEventArgs> TraitSaved;

        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// Returns the second constructor argument unchanged. The decorator itself never reads it.
        /// </summary>
        public IMapStorageAccess StorageAccess {
            get {
                return _storageAccess;
            }
        }

        #endregion Public Properties

        #region Fields

        /// <summary>
        /// Every storage call is passed through to this inner store. Dispose disposes it, so this
        /// decorator owns its lifetime.
        /// </summary>
        private readonly IMapStorage _storage;
        private readonly IMapStorageAccess _storageAccess;

        #endregion Fields

        #region Public Methods

        /// <summary>
        /// The event carries the plot object the caller passed in, not one reloaded after the count
        /// changed.
        /// </summary>
        public void IncrementCycleCount(Plot plot, bool flush) {
            _storage.IncrementCycleCount(plot, flush);

            RaisePlotSaved(plot);
        }


        /// <summary>
        /// The executed-navigation read and write both pass through without raising an event.
        /// </summary>
        public IList<ExecutedNavigationData> GetExecutedNavigations() {
            return _storage.GetExecutedNavigations();
        }

        public void AddOrUpdateExecutedNavigation(ExecutedNavigationData executedNavigationData) {
            _storage.AddOrUpdateExecutedNavigation(executedNavigationData);
        }

        /// <summary>
        /// plot.Key is read only after the inner call. A null plot therefore reaches the inner
        /// store before this method can fail.
        /// </summary>
        public void SetSequenceNumber(Plot plot, NavigationOrder navigationOrder) {
            _storage.SetSequenceNumber(plot, navigationOrder);

            RaiseSequenceNumberChanged(new SequenceNumberChangedEventArgs(plot.Key, navigationOrder));
        }

        private void RaiseSequenceNumberChanged(SequenceNumberChangedEventArgs args) {
            SequenceNumberChanged?.Invoke(this, args);
        }

        /// <summary>
        /// UpdateMap and UpdateMapInfo behave the same way. Both call the inner UpdateMapInfo and
        /// raise MapInfoUpdated with the MapInfo passed in.
        /// </summary>
        public void UpdateMap(MapInfo mapInfo) {
            _storage.UpdateMapInfo(mapInfo);

            RaiseMapUpdated(mapInfo);
        }

        public void UpdateMapInfo(MapInfo mapInfo) {
            _storage.UpdateMapInfo(mapInfo);

            RaiseMapUpdated(mapInfo);
        }

        /// <summary>
        /// Transactions are only passed through. Events are raised per call as writes happen, not
        /// held until CommitTransaction, so a handler that reads back during a transaction sees the
        /// uncommitted state.
        /// </summary>
        public void BeginTransaction() {
            _storage.BeginTransaction();
        }

        public void ClearCollectionInfo() {
            _storage.ClearCollectionInfo();
        }

        public void CommitTransaction() {
            _storage.CommitTransaction();
        }

        public void Compact() {
            _storage.Compact();
        }

        /// <summary>
        /// Raises only IdentifierDeleted. No IdentifierDataChanged events are raised for the
        /// per-plot values of that identifier.
        /// </summary>
        public void DeleteIdentifier(string identifierName) {
            _storage.DeleteIdentifier(identifierName);

            RaiseIdentifierDeleted(identifierName);
        }

        /// <summary>
        /// A delete is reported through the same data-changed event as a save. Handlers re-read the
        /// key to see whether a value is still there.
        /// </summary>
        public void DeleteIdentifierData(IdentifierDataKey identifierDataKey) {
            _storage.DeleteIdentifierData(identifierDataKey);

            RaiseIdentifierDataChanged(identifierDataKey);
        }

        public void DeleteLicense() {
            _storage.DeleteLicense();
        }

        /// <summary>
        /// The event carries only the key, because the plot is gone by the time it fires.
        /// </summary>
        public void DeletePlot(PlotKey plotKey) {
            _storage.DeletePlot(plotKey);

            RaisePlotDeleted(plotKey);
        }

        public void DeleteQuickNote(PlotKey plotKey) {
            _storage.DeleteQuickNote(plotKey);

            RaiseQuickNoteDeleted(plotKey);
        }

        /// <summary>
        /// Uses the same SettingChanged event as SaveSetting. The args hold just the name.
        /// </summary>
        public void DeleteSetting(string name) {
            _storage.DeleteSetting(name);

            RaiseSettingChanged(new SettingChangedEventArgs(name));
        }

        /// <summary>
        /// Sub-map info changes raise no event, whether deleted here or saved through
        /// SaveSubMapInfo.
        /// </summary>
        public void DeleteSubMapInfo(string name) {
            _storage.DeleteSubMapInfo(name);
        }

        public void DeleteTemplate(string templateName) {
            _storage.DeleteTemplate(templateName);
        }

        public void DeleteTrait(string traitName) {
            _storage.DeleteTrait(traitName);

            RaiseTraitDeleted(traitName);
        }

        public void DeleteTraitData(TraitDataKey traitDataKey) {
            _storage.DeleteTraitData(traitDataKey);

            RaiseTraitDataChanged(traitDataKey);
        }

        /// <summary>
        /// The inner store is disposed first and Disposed fires after it. If the inner Dispose
        /// throws, the event is not raised.
        /// </summary>
        public void Dispose() {
            _storage.Dispose();

            Disposed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The string filter search, like the other reads below, returns the inner store's result
        /// without change.
        /// </summary>
        public IList<PlotKey> FindPlotsByStringIdentifier(string identifierName, string filterValue, StringFilterComparison comparison) {
            return _storage.FindPlotsByStringIdentifier(identifierName, filterValue, comparison);
        }

        public GrainGageData GetAllGrainGageData(PlotKey plotKey) {
            return _storage.GetAllGrainGageData(plotKey);
        }

        public IList<Identifier> GetAllIdentifiers() {
            return _storage.GetAllIdentifiers();
        }

        public IList<SubMapInfo> GetAllSubMapInfo() {
            return _storage.GetAllSubMapInfo();
        }

        public IList<Template> GetAllTemplates() {
            return _storage.GetAllTemplates();
        }

        public IList<Trait> GetAllTraits() {
            return _storage.GetAllTraits();
        }

        public CollectionMode? GetCurrentCollectionMode() {
            return _storage.GetCurrentCollectionMode();
        }

        public string GetCurrentMoistureCurveName() {
            return _storage.GetCurrentMoistureCurveName();
        }

        public Template GetCurrentTemplate() {
            return _storage.GetCurrentTemplate();
        }

        public int? GetCycleCount(PlotKey plotKey) {
            return _storage.GetCycleCount(plotKey);
        }

        /// <summary>
        /// The four GetCycleDataForPlot overloads differ only in their key and cycle arguments, and
        /// each passes through unchanged.
        /// </summary>
        public Dictionary<int, IList<TraitData>> GetCycleDataForPlot(PlotKey plotKey) {
            return _storage.GetCycleDataForPlot(plotKey);
        }

        public IList<TraitData> GetCycleDataForPlot(PlotKey plotKey, int cycle) {
            return _storage.GetCycleDataForPlot(plotKey, cycle);
        }

        public TraitData GetCycleDataForPlot(TraitDataKey traitDataKey, int cycle) {
            return _storage.GetCycleDataForPlot(traitDataKey, cycle);
        }

        public Dictionary<int, TraitData> GetCycleDataForPlot(TraitDataKey traitDataKey) {
            return _storage.GetCycleDataForPlot(traitDataKey);
        }

        public int? GetFlushCount(PlotKey plotKey) {
            return _storage.GetFlushCount(plotKey);
        }

        public Identifier GetIdentifier(string identifierName) {
            return _storage.GetIdentifier(identifierName);
        }

        public IdentifierData GetIdentifierData(IdentifierDataKey identifierDataKey) {
            return _storage.GetIdentifierData(identifierDataKey);
        }

        public IList<IdentifierData> GetIdentifierDataForPlot(PlotKey plotKey) {
            return _storage.GetIdentifierDataForPlot(plotKey);
        }

        /// <summary>
        /// Sequence-number reads pass through. Only SetSequenceNumber raises an event.
        /// </summary>
        public int GetLastSequenceNumber(NavigationOrder navigationOrder) {
            return _storage.GetLastSequenceNumber(navigationOrder);
        }

        public AltaLicense GetLicense() {
            return _storage.GetLicense();
        }

        public MapInfo GetMapInfo() {
            return _storage.GetMapInfo();
        }

        public double? GetMoistureData(PlotKey plotKey, DateTime? repetitiveId) {
            return _storage.GetMoistureData(plotKey, repetitiveId);
        }

        public double? GetMoistureData(PlotKey plotKey) {
            return _storage.GetMoistureData(plotKey);
        }

        public int? GetObserverForPlot(PlotKey plotKey) {
            return _storage.GetObserverForPlot(plotKey);
        }

        public Plot GetPlot(PlotKey plotKey) {
            return _storage.GetPlot(plotKey);
        }

        public Plot GetPlot(int sequenceNumber, NavigationOrder navigationOrder) {
            return _storage.GetPlot(sequenceNumber, navigationOrder);
        }

        public PlotKey GetPlotKey(int sequenceNumber, NavigationOrder navigationOrder) {
            return _storage.GetPlotKey(sequenceNumber, navigationOrder);
        }

        public IList<PlotKey> GetPlotsInSequenceOrder(NavigationOrder navigationOrder) {
            return _storage.GetPlotsInSequenceOrder(navigationOrder);
        }

        public string GetQuickNote(PlotKey plotKey) {
            return _storage.GetQuickNote(plotKey);
        }

        public IList<DateTime> GetRepetitiveIds(string repetitiveTraitName, bool includeToday) {
            return _storage.GetRepetitiveIds(repetitiveTraitName, includeToday);
        }

        public int? GetSequenceNumber(PlotKey key, NavigationOrder navigationOrder) {
            return _storage.GetSequenceNumber(key, navigationOrder);
        }

        public IList<int> GetSequenceNumbersForSubMap(SubMapInfo submapInfo, NavigationOrder navigationOrder) {
            return _storage.GetSequenceNumbersForSubMap(submapInfo, navigationOrder);
        }

        /// <summary>
        /// The converter is handed to the inner store as is. This decorator never calls it.
        /// </summary>
        public T GetSetting<T>(string name, Func<string, T> converter) {
            return _storage.GetSetting(name, converter);
        }

        public SubMapInfo GetSubMapInfo(string subMapName) {
            return _storage.GetSubMapInfo(subMapName);
        }

        public Template GetTemplate(string templateName) {
            return _storage.GetTemplate(templateName);
        }

        public double? GetTestWeightData(PlotKey plotKey, DateTime? repetitiveId) {
            return _storage.GetTestWeightData(plotKey, repetitiveId);
        }

        public double? GetTestWeightData(PlotKey plotKey) {
            return _storage.GetTestWeightData(plotKey);
        }

        public Trait GetTrait(string traitName) {
            return _storage.GetTrait(traitName);
        }

        public TraitData GetTraitData(TraitDataKey traitDataKey) {
            return _storage.GetTraitData(traitDataKey);
        }

        public TraitData GetTraitData(TraitDataKey traitDataKey, int cycleNumber) {
            return _storage.GetTraitData(traitDataKey, cycleNumber);
        }

        public IList<TraitData> GetTraitDataForPlot(PlotKey plotKey) {
            return _storage.GetTraitDataForPlot(plotKey);
        }

        /// <summary>
        /// Forwards to the inner GetAllTraits, so it returns the same result as GetAllTraits above.
        /// </summary>
        public IList<Trait> GetTraits() {
            return _storage.GetAllTraits();
        }

        public IList<TraitData> GetUnExportedTraitData() {
            return _storage.GetUnExportedTraitData();
        }

        public IList<TraitData> GetUnExportedTraitDataForPlot(PlotKey plotKey) {
            return _storage.GetUnExportedTraitDataForPlot(plotKey);
        }

        public double? GetWeightData(PlotKey plotKey, DateTime? repetitiveId) {
            return _storage.GetWeightData(plotKey, repetitiveId);
        }

        public double? GetWeightData(PlotKey plotKey) {
            return _storage.GetWeightData(plotKey);
        }

        public bool HasAllGrainGageData(PlotKey plotKey) {
            return _storage.HasAllGrainGageData(plotKey);
        }

        public bool HasAllGrainGageData(PlotKey plotKey, DateTime? repetitiveId) {
            return _storage.HasAllGrainGageData(plotKey, repetitiveId);
        }

        public bool HasAnyData(PlotKey plotKey) {
            return _storage.HasAnyData(plotKey);
        }

        public bool HasAnyGrainGageData(PlotKey plotKey) {
            return _storage.HasAnyGrainGageData(plotKey);
        }

        public bool HasAnyGrainGageData(PlotKey plotKey, DateTime? repetitiveId) {
            return _storage.HasAnyGrainGageData(plotKey, repetitiveId);
        }

        public bool HasCustomTraitData(PlotKey plotKey, DateTime? repetitiveId) {
            return _storage.HasCustomTraitData(plotKey, repetitiveId);
        }

        public bool HasCustomTraitData(PlotKey plotKey) {
            return _storage.HasCustomTraitData(plotKey);
        }

        public bool HasDataForAllTraits(PlotKey plotKey, DateTime? repetitiveId, params string[] traits) {
            return _storage.HasDataForAllTraits(plotKey, repetitiveId, traits);
        }

        public bool HasDataForAllTraits(PlotKey plotKey, params string[] traits) {
            return _storage.HasDataForAllTraits(plotKey, traits);
        }

        public bool HasDataForAnyTrait(PlotKey plotKey, DateTime? repetitiveId, params string[] traits) {
            return _storage.HasDataForAnyTrait(plotKey, repetitiveId, traits);
        }

        public bool HasDataForAnyTrait(PlotKey plotKey, params string[] traits) {
            return _storage.HasDataForAnyTrait(plotKey, traits);
        }

        public bool HasDataForTraitsOtherThan(PlotKey plotKey, DateTime? repetitiveId, params string[] traits) {
            return _storage.HasDataForTraitsOtherThan(plotKey, repetitiveId, traits);
        }

        public bool HasDataForTraitsOtherThan(PlotKey plotKey, params string[] traits) {
            return _storage.HasDataForTraitsOtherThan(plotKey, traits);
        }

        public bool HasMoistureData(PlotKey plotKey) {
            return _storage.HasMoistureData(plotKey);
        }

        public bool HasMoistureData(PlotKey plotKey, DateTime? repetitiveId) {
            return _storage.HasMoistureData(plotKey, repetitiveId);
        }

        public bool HasQuickNote(PlotKey plotKey) {
            return _storage.HasQuickNote(plotKey);
        }

        public bool HasSetting(string name) {
            return _storage.HasSetting(name);
        }

        /// <summary>
        /// Reaches the inner store through the two-argument overload with a null repetitive id.
        /// HasWeightData and HasMoistureData instead call the inner one-argument overload.
        /// </summary>
        public bool HasTestWeightData(PlotKey plotKey) {
            return HasTestWeightData(plotKey, null);
        }

        public bool HasTestWeightData(PlotKey plotKey, DateTime? repetitiveId) {
            return _storage.HasTestWeightData(plotKey, repetitiveId);
        }

        public bool HasWeightData(PlotKey plotKey) {
            return _storage.HasWeightData(plotKey);
        }

        public bool HasWeightData(PlotKey plotKey, DateTime? repetitiveId) {
            return _storage.HasWeightData(plotKey, repetitiveId);
        }

        /// <summary>
        /// Raises TraitDataChanged so that listeners tracking export state see the mark, even
        /// though the value itself is unchanged.
        /// </summary>
        public void MarkTraitDataAsExported(TraitDataKey traitDataKey) {
            _storage.MarkTraitDataAsExported(traitDataKey);

            RaiseTraitDataChanged(traitDataKey);
        }

        /// <summary>
        /// Open passes through without an event. Callers that need notifications subscribe to this
        /// object, not to the inner store.
        /// </summary>
        public void Open() {
            _storage.Open();
        }

        /// <summary>
        /// The cycle and sub-cycle saves here raise no event, unlike the SaveTraitData overloads
        /// further down.
        /// </summary>
        public void SaveCycleData(string value, TraitDataKey traitDataKey, int cycle) {
            _storage.SaveCycleData(value, traitDataKey, cycle);
        }

        public void SaveCycleData(DateTime value, TraitDataKey traitDataKey, int cycle) {
            _storage.SaveCycleData(value, traitDataKey, cycle);
        }

        public void SaveCycleData(double value, TraitDataKey traitDataKey, int cycle) {
            _storage.SaveCycleData(value, traitDataKey, cycle);
        }

        public void SaveCycleData(int value, TraitDataKey traitDataKey, int cycle) {
            _storage.SaveCycleData(value, traitDataKey, cycle);
        }

        public void SaveSubCycleData(double value, TraitDataKey traitDataKey, int cycle, int subCycle) {
            _storage.SaveSubCycleData(value, traitDataKey, cycle, subCycle);
        }

        public void SaveIdentifier(Identifier identifier) {
            _storage.SaveIdentifier(identifier);

            RaiseIdentifierSaved(identifier);
        }

        /// <summary>
        /// The dictionary is enumerated twice, first by the inner store and then here, and events
        /// are raised only after the whole batch is saved. For example, three entries give three
        /// IdentifierDataChanged events, each keyed by identifierName and that entry's plot. An
        /// empty dictionary raises nothing.
        /// </summary>
        public void SaveIdentifierData(string identifierName, Dictionary<PlotKey, string> values, Action progressHandler) {
            _storage.SaveIdentifierData(identifierName, values, progressHandler);

            foreach ( KeyValuePair<PlotKey, string> keyValuePair in values ) {
                var identifierDataKey = new IdentifierDataKey(identifierName, keyValuePair.Key);

                RaiseIdentifierDataChanged(identifierDataKey);
            }
        }

        /// <summary>
        /// The four single-value overloads differ only in value type. Each raises one
        /// IdentifierDataChanged for the key it was given.
        /// </summary>
        public void SaveIdentifierData(string value, IdentifierDataKey identifierDataKey) {
            _storage.SaveIdentifierData(value, identifierDataKey);

            RaiseIdentifierDataChanged(identifierDataKey);
        }

        public void SaveIdentifierData(DateTime value, IdentifierDataKey identifierDataKey) {
            _storage.SaveIdentifierData(value, identifierDataKey);

            RaiseIdentifierDataChanged(identifierDataKey);
        }

        public void SaveIdentifierData(double value, IdentifierDataKey identifierDataKey) {
            _storage.SaveIdentifierData(value, identifierDataKey);

            RaiseIdentifierDataChanged(identifierDataKey);
        }

        public void SaveIdentifierData(int value, IdentifierDataKey identifierDataKey) {
            _storage.SaveIdentifierData(value, identifierDataKey);

            RaiseIdentifierDataChanged(identifierDataKey);
        }

        /// <summary>
        /// The event key is built here from the fixed name "Moisture" and the plot. Listeners
        /// filtering by trait name must match that string exactly.
        /// </summary>
        public void SaveMoistureData(double value, PlotKey plotKey) {
            _storage.SaveMoistureData(value, plotKey);

            var traitDataKey = new TraitDataKey("Moisture", plotKey);

            RaiseTraitDataChanged(traitDataKey);
        }

        /// <summary>
        /// Uses the three-argument TraitDataKey so the repetitive id is part of the event key. A
        /// null id is passed through as is.
        /// </summary>
        public void SaveMoistureData(double value, PlotKey plotKey, DateTime? repetitiveId) {
            _storage.SaveMoistureData(value, plotKey, repetitiveId);

            var traitDataKey = new TraitDataKey("Moisture", repetitiveId, plotKey);

            RaiseTraitDataChanged(traitDataKey);
        }

        public void SavePlot(Plot plot) {
            _storage.SavePlot(plot);

            RaisePlotSaved(plot);
        }

        /// <summary>
        /// The sequence is turned into an array once, so a lazy enumerable is not run twice. The
        /// events then cover exactly the plots that were saved. An input that is already a Plot[]
        /// is reused without copying.
        /// </summary>
        public void SavePlots(IEnumerable<Plot> plots, Action progressHandler) {
            Plot[] arr = plots as Plot[] ?? plots.ToArray();

            _storage.SavePlots(arr, progressHandler);

            //
            //	for speed we coult do one event saying that all the plots changed, but I'd rather
            //	deal with any real performance issue, not an imagined one
            //
            foreach ( Plot p in arr ) {
                RaisePlotSaved(p);
            }
        }

        /// <summary>
        /// The event is given the new note text, which lets listeners use it without reading it
        /// back.
        /// </summary>
        public void SaveQuickNote(string note, PlotKey plotKey) {
            _storage.SaveQuickNote(note, plotKey);

            RaiseQuickNoteSaved(plotKey, note);
        }

        /// <summary>
        /// Setting saves and deletes share one event shape that carries only the name.
        /// </summary>
        public void SaveSetting(string name, string value) {
            _storage.SaveSetting(name, value);

            RaiseSettingChanged(new SettingChangedEventArgs(name));
        }

        public void SaveSubMapInfo(SubMapInfo subMapInfo) {
            _storage.SaveSubMapInfo(subMapInfo);
        }

        /// <summary>
        /// The stored template with the same name is read before the save, so the event can carry
        /// both the new and the previous version. A null template skips the lookup, and the event
        /// then carries null for both. If no template with that name exists, original is whatever
        /// the inner GetTemplate returns.
        /// </summary>
        public void SaveTemplate(Template template) {
            Template original = null;

            if ( template != null ) {
                original = _storage.GetTemplate(template.Name);
            }

            _storage.SaveTemplate(template);

            RaiseTemplateSaved(template, original);
        }

        /// <summary>
        /// The test weight saves mirror the moisture saves but use the fixed trait name
        /// "TestWeight".
        /// </summary>
        public void SaveTestWeightData(double value, PlotKey plotKey) {
            _storage.SaveTestWeightData(value, plotKey);

            var traitDataKey = new TraitDataKey("TestWeight", plotKey);

            RaiseTraitDataChanged(traitDataKey);
        }

        public void SaveTestWeightData(double value, PlotKey plotKey, DateTime? repetitiveId) {
            _storage.SaveTestWeightData(value, plotKey, repetitiveId);

            var traitDataKey = new TraitDataKey("TestWeight", repetitiveId, plotKey);

            RaiseTraitDataChanged(traitDataKey);
        }

        /// <summary>
        /// Carries the Trait object the caller passed in.
        /// </summary>
        public void SaveTrait(Trait trait) {
            _storage.SaveTrait(trait);

            RaiseTraitSaved(trait);
        }

        /// <summary>
        /// The four SaveTraitData overloads differ only in value type. Each raises TraitDataChanged
        /// for its key after the inner save.
        /// </summary>
        public void SaveTraitData(string value, TraitDataKey traitDataKey) {
            _storage.SaveTraitData(value, traitDataKey);

            RaiseTraitDataChanged(traitDataKey);
        }

        public void SaveTraitData(DateTime value, TraitDataKey traitDataKey) {
            _storage.SaveTraitData(value, traitDataKey);

            RaiseTraitDataChanged(traitDataKey);
        }

        public void SaveTraitData(double value, TraitDataKey traitDataKey) {
            _storage.SaveTraitData(value, traitDataKey);

            RaiseTraitDataChanged(traitDataKey);
        }

        public void SaveTraitData(int value, TraitDataKey traitDataKey) {
            _storage.SaveTraitData(value, traitDataKey);

            RaiseTraitDataChanged(traitDataKey);
        }

        /// <summary>
        /// The weight saves mirror the moisture saves but use the fixed trait name "Weight".
        /// </summary>
        public void SaveWeightData(double value, PlotKey plotKey) {
            _storage.SaveWeightData(value, plotKey);

            var traitDataKey = new TraitDataKey("Weight", plotKey);

            RaiseTraitDataChanged(traitDataKey);
        }

        public void SaveWeightData(double value, PlotKey plotKey, DateTime? repetitiveId) {
            _storage.SaveWeightData(value, plotKey, repetitiveId);

            var traitDataKey = new TraitDataKey("Weight", repetitiveId, plotKey);

            RaiseTraitDataChanged(traitDataKey);
        }

        /// <summary>
        /// Both collection mode overloads pass their argument through unchanged and raise no event.
        /// </summary>
        public void SetCurrentCollectionMode(CollectionMode? collectionMode) {
            _storage.SetCurrentCollectionMode(collectionMode);
        }

        public void SetCurrentCollectionMode(CollectionMode collectionMode) {
            _storage.SetCurrentCollectionMode(collectionMode);
        }

        public void SetCurrentMoistureCurveName(string moistureCurveName) {
            _storage.SetCurrentMoistureCurveName(moistureCurveName);
        }

        public void SetCurrentTemplateName(string templateName) {
            _storage.SetCurrentTemplateName(templateName);
        }

        public void SetLicense(AltaLicense license) {
            _storage.SetLicense(license);
        }

        /// <summary>
        /// Raises nothing, unlike IncrementCycleCount, which raises PlotSaved for the same plot.
        /// </summary>
        public void SetObserverForPlot(Plot plot, int observer) {
            _storage.SetObserverForPlot(plot, observer);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Each raise helper uses ?.Invoke, which reads the event field once. Its argument object
        /// is only built when at least one handler is subscribed.
        /// </summary>
        private void RaiseIdentifierDataChanged(IdentifierDataKey key) {
            IdentifierDataChanged?.Invoke(this, new PlotDataChangedEventArgs<IdentifierDataKey>(key));
        }

        private void RaiseIdentifierDeleted(string name) {
            IdentifierDeleted?.Invoke(this, new IdentifierDeletedEventArgs(name));
        }

        private void RaiseIdentifierSaved(Identifier identifier) {
            IdentifierSaved?.Invoke(this, new IdentifierSavedEventArgs(identifier));
        }

        private void RaiseMapUpdated(MapInfo mapInfo) {
            MapInfoUpdated?.Invoke(this, new MapInfoUpdatedEventArgs(mapInfo));
        }

        private void RaisePlotDeleted(PlotKey plotKey) {
            PlotDeleted?.Invoke(this, new PlotDeletedEventArgs(plotKey));
        }

        private void RaisePlotSaved(Plot plot) {
            PlotSaved?.Invoke(this, new PlotSavedEventArgs(plot));
        }

        /// <summary>
        /// A null note in QuickNoteChangedEventArgs is what marks a deletion, as opposed to
        /// RaiseQuickNoteSaved.
        /// </summary>
        private void RaiseQuickNoteDeleted(PlotKey plotKey) {
            QuickNoteChanged?.Invoke(this, new QuickNoteChangedEventArgs(plotKey, null));
        }

        private void RaiseQuickNoteSaved(PlotKey plotKey, string note) {
            QuickNoteChanged?.Invoke(this, new QuickNoteChangedEventArgs(plotKey, note));
        }

        private void RaiseSettingChanged(SettingChangedEventArgs args) {
            SettingChanged?.Invoke(this, args);
        }

        /// <summary>
        /// The previous template comes first from SaveTemplate's lookup. It is null when the saved
        /// template was null.
        /// </summary>
        private void RaiseTemplateSaved(Template template, Template original) {
            TemplateChanged?.Invoke(this, new TemplateChangedEventArgs(template, original));
        }

        /// <summary>
        /// Moisture, weight, test weight, trait data and export-mark changes all go through this
        /// one helper.
        /// </summary>
        private void RaiseTraitDataChanged(TraitDataKey key) {
            TraitDataChanged?.Invoke(this, new PlotDataChangedEventArgs<TraitDataKey>(key));
        }

        private void RaiseTraitDeleted(string traitName) {
            TraitDeleted?.Invoke(this, new TraitDeletedEventArgs(traitName));
        }

        private void RaiseTraitSaved(Trait trait) {
            TraitSaved?.Invoke(this, new TraitSavedEventArgs(trait));
        }
        #endregion Private Methods
    }

    /// <summary>
    /// Derives from AsyncEventArgs, unlike the EventArgs-based classes below. Its properties are
    /// set only in the constructor.
    /// </summary>
    public class SequenceNumberChangedEventArgs : AsyncEventArgs {
        #region Constructors

        public SequenceNumberChangedEventArgs(PlotKey plotKey, NavigationOrder navigationOrder) {
            PlotKey = plotKey;
            NavigationOrder = navigationOrder;
        }

        #endregion Constructors

        #region Public Properties

        public NavigationOrder NavigationOrder { get; private set; }

        public PlotKey PlotKey { get; private set; }

        #endregion Public Properties
    }
    /// <summary>
    /// Carries only the name of the deleted identifier. Its properties are set only in the
    /// constructor.
    /// </summary>
    public class IdentifierDeletedEventArgs : EventArgs {
        #region Constructors

        public IdentifierDeletedEventArgs(string name) {
            IdentifierName = name;
        }

        #endregion Constructors

        #region Public Properties

        public string IdentifierName { get; private set; }

        #endregion Public Properties
    }


    /// <summary>
    /// Carries only the key, because the deleted plot can no longer be loaded.
    /// </summary>
    public class PlotDeletedEventArgs : EventArgs {
        #region Constructors

        public PlotDeletedEventArgs(PlotKey pk) {
            PlotKey = pk;
        }

        #endregion Constructors

        #region Public Properties

        public PlotKey PlotKey { get; private set; }

        #endregion Public Properties
    }


    /// <summary>
    /// Carries only the name of the deleted trait.
    /// </summary>
    public class TraitDeletedEventArgs : EventArgs {
        #region Constructors

        public TraitDeletedEventArgs(string traitName) {
            TraitName = traitName;
        }

        #endregion Constructors

        #region Public Properties

        public string TraitName { get; private set; }

        #endregion Public Properties
    }
    /// <summary>
    /// Derives from AsyncEventArgs and holds the MapInfo instance passed to UpdateMap or
    /// UpdateMapInfo.
    /// </summary>
    public class MapInfoUpdatedEventArgs : AsyncEventArgs {
        #region Constructors

        public MapInfoUpdatedEventArgs(MapInfo mapInfo) {
            MapInfo = mapInfo;
        }

        #endregion Constructors

        #region Public Properties

        public MapInfo MapInfo { get; private set; }

        #endregion Public Properties
    }
}
