/*
 * Turns the synchronous calls of one map file's store into the task-based IGeoMapStorage
 * interface. Reads call the store at once and wrap its result with Task.FromResult; list reads
 * also copy the result and turn null into an empty list. Writes go through Run, so a failing store
 * call comes back as a faulted task. DoInTransaction brackets work in the store's BeginTransaction
 * and CommitTransaction. A static AsyncLocal set of transaction keys lets a nested call in the
 * same async flow join the outer transaction, whether it is made on this adapter or on any adapter
 * sharing the key. GeoMapStorageExtensions hands the wrapped store back to synchronous callers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Devices;

namespace ELBELIA.Alta.Storage.Map
{
    /// <summary>
    /// A map file's store (<see cref="IMapStorage"/>) as the program's <see cref="IGeoMapStorage"/>.
    /// The file keeps no repetitive id on quick notes, observers and sequence numbers, so those
    /// calls read and write the plot's single value.
    /// </summary>
    public class GeoMapStorageAdapter : IGeoMapStorage
    {
        // The stores whose transaction the current flow has open, so a nested DoInTransaction
        // joins it instead of beginning a second one.
        private static readonly AsyncLocal<ImmutableHashSet<object>> OpenTransactions = new AsyncLocal<ImmutableHashSet<object>>();
        /// <summary>
        /// Key under which this adapter's open transaction is recorded in OpenTransactions.
        /// Adapters built with the same key join each other's transactions instead of calling
        /// BeginTransaction again.
        /// </summary>
        private readonly object _transactionKey;

        /// <summary>
        /// Uses the store object itself as the key, so only adapters over this same IMapStorage
        /// instance share a transaction.
        /// </summary>
        public GeoMapStorageAdapter(IMapStorage mapStorage, MapProjectIdentifier mapProjectIdentifier)
            : this(mapStorage, mapProjectIdentifier, mapStorage)
        {
        }

        /// <param name="transactionKey">The file all stores over the same map share.</param>
        public GeoMapStorageAdapter(IMapStorage mapStorage, MapProjectIdentifier mapProjectIdentifier, object transactionKey)
        {
            // MapStorage is checked before the fallback below uses it, so the key is never null. A
            // null transactionKey falls back to the store, as in the two-argument constructor.
            MapStorage = mapStorage ?? throw new ArgumentNullException(nameof(mapStorage));
            MapProjectIdentifier = mapProjectIdentifier;
            _transactionKey = transactionKey ?? mapStorage;
        }

        public IMapStorage MapStorage { get; }

        public MapProjectIdentifier MapProjectIdentifier { get; }

        /// <summary>
        /// Disposing the adapter disposes the wrapped store, so the adapter owns it.
        /// </summary>
        public void Dispose() => MapStorage.Dispose();

        public async Task DoInTransaction(Func<CancellationToken, Task> action, CancellationToken cancellationToken = default)
        {
            // Delegates to the generic form with a placeholder result of true, so both forms share
            // one path for joining, beginning and committing.
            await DoInTransaction(async ct =>
            {
                await action(ct).ConfigureAwait(false);
                return true;
            }, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// The file has no rollback: what the action wrote before it failed is committed too.
        /// </summary>
        public async Task<T> DoInTransaction<T>(Func<CancellationToken, Task<T>> action, CancellationToken cancellationToken = default)
        {
            // A flow that never opened a transaction sees null here, which is treated as an empty
            // set.
            var open = OpenTransactions.Value ?? ImmutableHashSet<object>.Empty;
            // Joined call: an outer call on the same key has already begun a transaction and will
            // commit it, so the action runs without a second BeginTransaction. Example: inside
            // DoInTransaction, a call to DoInTransaction on another adapter with the same key
            // finds the key in the set, giving one Begin and one Commit overall.
            if (open.Contains(_transactionKey))
            {
                return await action(cancellationToken).ConfigureAwait(false);
            }

            // Cancellation is checked only before beginning. Once the transaction has begun, the
            // token is just handed to the action, and the commit in finally still runs.
            cancellationToken.ThrowIfCancellationRequested();
            MapStorage.BeginTransaction();
            // A new immutable set is assigned rather than the old one being changed, so other
            // flows holding the old set keep seeing it. The new value flows into the awaited
            // action, which is how nested calls find the key.
            OpenTransactions.Value = open.Add(_transactionKey);
            try
            {
                return await action(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                // The key is removed before committing, and the commit runs whether or not the
                // action threw. If CommitTransaction itself throws, that exception replaces any
                // exception from the action.
                OpenTransactions.Value = open;
                MapStorage.CommitTransaction();
            }
        }

        /// <summary>
        /// Reads run the store call before any task exists, so a failing read throws from the call
        /// itself, unlike writes passed to Run.
        /// </summary>
        public Task<MapInfo> GetMapInfo() => Task.FromResult(MapStorage.GetMapInfo());

        public Task UpdateMapInfo(MapInfo mapInfo) => Run(() => MapStorage.UpdateMapInfo(mapInfo));

        public Task<SubMapInfo> GetSubMapInfo(string subMapName) => Task.FromResult(MapStorage.GetSubMapInfo(subMapName));

        public Task<IReadOnlyList<SubMapInfo>> GetAllSubMapInfo() => List(MapStorage.GetAllSubMapInfo());

        public Task SaveSubMapInfo(SubMapInfo subMapInfo) => Run(() => MapStorage.SaveSubMapInfo(subMapInfo));

        public Task DeleteSubMapInfo(string name) => Run(() => MapStorage.DeleteSubMapInfo(name));

        public Task<bool> HasSetting(string name) => Task.FromResult(MapStorage.HasSetting(name));

        public Task<T> GetSetting<T>(string name, Func<string, T> converter) => Task.FromResult(MapStorage.GetSetting(name, converter));

        /// <summary>
        /// As the other form: a missing or empty setting gives default(T) without calling the converter.
        /// </summary>
        public async Task<T> GetSetting<T>(string name, Func<string, Task<T>> converter)
        {
            // The store gives null instead of a task when it skips the converter. Awaiting that
            // null would throw, so the null case returns default(T).
            var converted = MapStorage.GetSetting(name, converter);
            return converted == null ? default : await converted.ConfigureAwait(false);
        }

        public Task SaveSetting(string name, string value) => Run(() => MapStorage.SaveSetting(name, value));

        public Task DeleteSetting(string name) => Run(() => MapStorage.DeleteSetting(name));

        public Task<IReadOnlyList<Trait>> GetAllTraits() => List(MapStorage.GetAllTraits());

        public Task<Trait> GetTrait(string traitName) => Task.FromResult(MapStorage.GetTrait(traitName));

        public Task SaveTrait(Trait trait) => Run(() => MapStorage.SaveTrait(trait));

        public Task DeleteTrait(string traitName) => Run(() => MapStorage.DeleteTrait(traitName));

        public Task<IReadOnlyList<Identifier>> GetAllIdentifiers() => List(MapStorage.GetAllIdentifiers());

        public Task<Identifier> GetIdentifier(string identifierName) => Task.FromResult(MapStorage.GetIdentifier(identifierName));

        public Task SaveIdentifier(Identifier identifier) => Run(() => MapStorage.SaveIdentifier(identifier));

        public Task<IdentifierData> GetIdentifierData(IdentifierDataKey identifierDataKey) => Task.FromResult(MapStorage.GetIdentifierData(identifierDataKey));

        public Task SaveIdentifierData(string value, IdentifierDataKey identifierDataKey) => Run(() => MapStorage.SaveIdentifierData(value, identifierDataKey));

        public Task SaveIdentifierData(DateTime value, IdentifierDataKey identifierDataKey) => Run(() => MapStorage.SaveIdentifierData(value, identifierDataKey));

        public Task SaveIdentifierData(double value, IdentifierDataKey identifierDataKey) => Run(() => MapStorage.SaveIdentifierData(value, identifierDataKey));

        public Task SaveIdentifierData(int value, IdentifierDataKey identifierDataKey) => Run(() => MapStorage.SaveIdentifierData(value, identifierDataKey));

        public Task<IReadOnlyList<PlotKey>> FindPlotsByStringIdentifier(string identifierName, string filterValue, StringFilterComparison comparison) =>
            List(MapStorage.FindPlotsByStringIdentifier(identifierName, filterValue, comparison));

        /// <summary>
        /// A null plot from the store is passed on as is, where GetExistingPlot would throw.
        /// </summary>
        public Task<Plot> GetPlot(PlotKey plotKey) => Task.FromResult(MapStorage.GetPlot(plotKey));

        public Task SavePlot(Plot plot) => Run(() => MapStorage.SavePlot(plot));

        public Task<IReadOnlyList<PlotKey>> GetPlotsInSequenceOrder(NavigationOrder navigationOrder) => List(MapStorage.GetPlotsInSequenceOrder(navigationOrder));

        public Task<int?> GetSequenceNumber(PlotKey plotKey, NavigationOrder navigationOrder, RepetitiveId repetitiveId = default) =>
            Task.FromResult(MapStorage.GetSequenceNumber(plotKey, navigationOrder));

        /// <summary>
        /// GetExistingPlot runs inside Run, so a missing plot gives a faulted task with
        /// KeyNotFoundException rather than a null Plot reaching the store.
        /// </summary>
        public Task SetSequenceNumber(PlotKey plotKey, NavigationOrder navigationOrder, RepetitiveId repetitiveId = default) =>
            Run(() => MapStorage.SetSequenceNumber(GetExistingPlot(plotKey), navigationOrder));

        public Task<int> GetLastSequenceNumber(NavigationOrder navigationOrder) => Task.FromResult(MapStorage.GetLastSequenceNumber(navigationOrder));

        /// <summary>
        /// Same as GetTraitData: plot data here means trait data.
        /// </summary>
        public Task<TraitData> GetPlotData(TraitDataKey traitDataKey) => GetTraitData(traitDataKey);

        public Task<TraitData> GetTraitData(TraitDataKey traitDataKey) => Task.FromResult(MapStorage.GetTraitData(traitDataKey));

        public Task SavePlotData(string value, TraitDataKey traitDataKey) => Run(() => MapStorage.SaveTraitData(value, traitDataKey));

        public Task SavePlotData(DateTime value, TraitDataKey traitDataKey) => Run(() => MapStorage.SaveTraitData(value, traitDataKey));

        public Task SavePlotData(double value, TraitDataKey traitDataKey) => Run(() => MapStorage.SaveTraitData(value, traitDataKey));

        public Task SavePlotData(int value, TraitDataKey traitDataKey) => Run(() => MapStorage.SaveTraitData(value, traitDataKey));

        public Task DeletePlotData(TraitDataKey traitDataKey) => Run(() => MapStorage.DeleteTraitData(traitDataKey));

        public Task SaveCycleData(double value, TraitDataKey traitDataKey, int cycle) => Run(() => MapStorage.SaveCycleData(value, traitDataKey, cycle));

        public Task SaveSubCycleData(double value, TraitDataKey traitDataKey, int cycle, int subCycle) => Run(() => MapStorage.SaveSubCycleData(value, traitDataKey, cycle, subCycle));

        public Task<IReadOnlyList<DateTime>> GetRepetitiveIds(string repetitiveTraitName, bool includeToday) => List(MapStorage.GetRepetitiveIds(repetitiveTraitName, includeToday));

        public Task<bool> HasAnyGrainGageData(PlotKey plotKey) => Task.FromResult(MapStorage.HasAnyGrainGageData(plotKey));

        public Task<bool> HasAnyGrainGageData(PlotKey plotKey, DateTime? repetitiveId) => Task.FromResult(MapStorage.HasAnyGrainGageData(plotKey, repetitiveId));

        public Task<string> GetQuickNote(PlotKey plotKey, RepetitiveId repetitiveId) => Task.FromResult(MapStorage.GetQuickNote(plotKey));

        public Task SaveQuickNote(string note, PlotKey plotKey, RepetitiveId repetitiveId) => Run(() => MapStorage.SaveQuickNote(note, plotKey));

        public Task DeleteQuickNote(PlotKey plotKey, RepetitiveId repetitiveId) => Run(() => MapStorage.DeleteQuickNote(plotKey));

        public Task<int?> GetObserverForPlot(PlotKey plotKey, RepetitiveId repetitiveId) => Task.FromResult(MapStorage.GetObserverForPlot(plotKey));

        /// <summary>
        /// As in SetSequenceNumber, the plot is loaded first, and a missing plot faults the
        /// returned task.
        /// </summary>
        public Task SetObserverForPlot(PlotKey plotKey, int observer, RepetitiveId repetitiveId) =>
            Run(() => MapStorage.SetObserverForPlot(GetExistingPlot(plotKey), observer));

        public Task<IReadOnlyList<Template>> GetAllTemplates() => List(MapStorage.GetAllTemplates());

        public Task<Template> GetTemplate(string templateName) => Task.FromResult(MapStorage.GetTemplate(templateName));

        public Task SaveTemplate(Template template) => Run(() => MapStorage.SaveTemplate(template));

        public Task SetCurrentTemplateName(string templateName) => Run(() => MapStorage.SetCurrentTemplateName(templateName));

        public Task SetCurrentCollectionMode(CollectionMode? collectionMode) => Run(() => MapStorage.SetCurrentCollectionMode(collectionMode));

        public Task SetCurrentMoistureCurveName(string moistureCurveName) => Run(() => MapStorage.SetCurrentMoistureCurveName(moistureCurveName));

        public Task<IReadOnlyList<ExecutedNavigationData>> GetExecutedNavigations() => List(MapStorage.GetExecutedNavigations());

        public Task AddOrUpdateExecutedNavigations(ExecutedNavigationData executedNavigationData) =>
            Run(() => MapStorage.AddOrUpdateExecutedNavigation(executedNavigationData));

        /// <summary>
        /// Throws KeyNotFoundException naming the key when the store returns null. Both callers
        /// invoke it inside Run, so the exception ends up in their task.
        /// </summary>
        private Plot GetExistingPlot(PlotKey plotKey) =>
            MapStorage.GetPlot(plotKey) ?? throw new KeyNotFoundException($"The map has no plot at {plotKey}");

        /// <summary>
        /// A null sequence from the store becomes an empty list. Otherwise ToList copies it, so the
        /// caller gets a list separate from the one the store returned.
        /// </summary>
        private static Task<IReadOnlyList<T>> List<T>(IEnumerable<T> items) =>
            Task.FromResult<IReadOnlyList<T>>(items?.ToList() ?? new List<T>());

        // Runs the call at once, as the file's store does; an exception comes back in the task.
        private static Task Run(Action action)
        {
            // The action runs on the caller's thread before Run returns, so the returned task is
            // already complete or faulted when the caller gets it.
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception e)
            {
                // Task.FromException keeps the original exception, which await rethrows.
                return Task.FromException(e);
            }
        }
    }

    /// <summary>
    /// Only an IGeoMapStorage that is a GeoMapStorageAdapter yields a store. Any other
    /// implementation, or a null receiver, ends in NotSupportedException.
    /// </summary>
    public static class GeoMapStorageExtensions
    {
        /// <summary>
        /// The synchronous store under a map file's <see cref="GeoMapStorageAdapter"/>, for the older callers.
        /// </summary>
        public static IMapStorage AsMapStorage(this IGeoMapStorage storage) =>
            (storage as GeoMapStorageAdapter)?.MapStorage ?? throw new NotSupportedException("The map storage has no synchronous store");
    }
}
