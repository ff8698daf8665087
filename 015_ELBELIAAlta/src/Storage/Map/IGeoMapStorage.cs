/*
 * Holds the members through which the program reads and writes one open map project. Nearly all
 * members return tasks that an implementer completes. The default members either forward to
 * GetSequenceNumber or call the AsMapStorage view of the same object. Those calls wrap a
 * synchronous result in Task.FromResult, so their work runs on the caller and an already-completed
 * task comes back. Values tied to a repeat day take a RepetitiveId, which keeps only the date
 * part.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Devices;

namespace ELBELIA.Alta.Storage.Map
{
    /// <summary>
    /// The store of one map project as the program reads and writes it: asynchronous, keyed by its
    /// project identifier, with repetitive ids on quick notes, observers and sequence numbers.
    /// </summary>
    public interface IGeoMapStorage : IDisposable
    {
        MapProjectIdentifier MapProjectIdentifier { get; }

        /// <summary>
        /// The action is handed the token passed here; when it is left out, the token is
        /// CancellationToken.None, which never cancels.
        /// </summary>
        Task DoInTransaction(Func<CancellationToken, Task> action, CancellationToken cancellationToken = default);

        /// <summary>
        /// Same as the overload above, but hands back the action's result.
        /// </summary>
        Task<T> DoInTransaction<T>(Func<CancellationToken, Task<T>> action, CancellationToken cancellationToken = default);

        Task<MapInfo> GetMapInfo();

        Task UpdateMapInfo(MapInfo mapInfo);

        Task<SubMapInfo> GetSubMapInfo(string subMapName);

        Task<IReadOnlyList<SubMapInfo>> GetAllSubMapInfo();

        Task SaveSubMapInfo(SubMapInfo subMapInfo);

        Task DeleteSubMapInfo(string name);

        Task<bool> HasSetting(string name);

        /// <summary>
        /// The converter turns the stored text into T; the next overload takes a converter that is
        /// itself asynchronous.
        /// </summary>
        Task<T> GetSetting<T>(string name, Func<string, T> converter);

        Task<T> GetSetting<T>(string name, Func<string, Task<T>> converter);

        Task SaveSetting(string name, string value);

        Task DeleteSetting(string name);

        Task<IReadOnlyList<Trait>> GetAllTraits();

        Task<Trait> GetTrait(string traitName);

        Task SaveTrait(Trait trait);

        Task DeleteTrait(string traitName);

        Task<IReadOnlyList<Identifier>> GetAllIdentifiers();

        Task<Identifier> GetIdentifier(string identifierName);

        Task SaveIdentifier(Identifier identifier);

        Task<IdentifierData> GetIdentifierData(IdentifierDataKey identifierDataKey);

        /// <summary>
        /// C# picks among these overloads by the value's static type, so an int argument goes to
        /// the int form below, not the double one.
        /// </summary>
        Task SaveIdentifierData(string value, IdentifierDataKey identifierDataKey);

        Task SaveIdentifierData(DateTime value, IdentifierDataKey identifierDataKey);

        Task SaveIdentifierData(double value, IdentifierDataKey identifierDataKey);

        Task SaveIdentifierData(int value, IdentifierDataKey identifierDataKey);

        Task<IReadOnlyList<PlotKey>> FindPlotsByStringIdentifier(string identifierName, string filterValue, StringFilterComparison comparison);

        Task<Plot> GetPlot(PlotKey plotKey);

        Task SavePlot(Plot plot);

        Task<IReadOnlyList<PlotKey>> GetPlotsInSequenceOrder(NavigationOrder navigationOrder);

        /// <summary>
        /// Leaving repetitiveId out passes default(RepetitiveId), which is RepetitiveId.None, the
        /// key of a trait that is not repetitive. GetLatestSequenceNumber below relies on this
        /// default.
        /// </summary>
        Task<int?> GetSequenceNumber(PlotKey plotKey, NavigationOrder navigationOrder, RepetitiveId repetitiveId = default);

        Task SetSequenceNumber(PlotKey plotKey, NavigationOrder navigationOrder, RepetitiveId repetitiveId = default);

        Task<int> GetLastSequenceNumber(NavigationOrder navigationOrder);

        /// <summary>The program's name for the plot's sequence number in the order (its latest one).</summary>
        Task<int?> GetLatestSequenceNumber(PlotKey plotKey, NavigationOrder navigationOrder) => GetSequenceNumber(plotKey, navigationOrder);

        /// <summary>The program's form: the plot at a sequence number of the order, or null.</summary>
        Task<PlotKey> GetPlotKey(int sequenceNumber, NavigationOrder navigationOrder) =>
            Task.FromResult(this.AsMapStorage().GetPlotKey(sequenceNumber, navigationOrder));

        /// <summary>The program's form: the sequence numbers in the order of the plots inside the sub map.</summary>
        Task<IList<int>> GetLatestSequenceNumbersForSubMap(SubMapInfo subMapInfo, NavigationOrder navigationOrder) =>
            Task.FromResult(this.AsMapStorage().GetSequenceNumbersForSubMap(subMapInfo, navigationOrder));

        /// <summary>The program's form: whether the plot holds data of a custom (non-device) trait.</summary>
        Task<bool> HasCustomTraitData(PlotKey plotKey, RepetitiveId repetitiveId) =>
            Task.FromResult(this.AsMapStorage().HasCustomTraitData(plotKey, repetitiveId));

        /// <summary>The program's form: the plot's grain gage reads (weight, moisture, test weight).</summary>
        Task<GrainGageData> GetAllGrainGageData(PlotKey plotKey) => Task.FromResult(this.AsMapStorage().GetAllGrainGageData(plotKey));

        /// <summary>The program's form: the plot's weight of the repetition.</summary>
        Task<double?> GetWeightData(PlotKey plotKey, RepetitiveId repetitiveId) => Task.FromResult(this.AsMapStorage().GetWeightData(plotKey, repetitiveId));

        /// <summary>The program's form: the plot's moisture of the repetition.</summary>
        Task<double?> GetMoistureData(PlotKey plotKey, RepetitiveId repetitiveId) => Task.FromResult(this.AsMapStorage().GetMoistureData(plotKey, repetitiveId));

        Task<TraitData> GetPlotData(TraitDataKey traitDataKey);

        Task<TraitData> GetTraitData(TraitDataKey traitDataKey);

        /// <summary>
        /// As with SaveIdentifierData, the overload follows the static type: a value of 12.0 goes
        /// to the double form and 12 to the int form.
        /// </summary>
        Task SavePlotData(string value, TraitDataKey traitDataKey);

        Task SavePlotData(DateTime value, TraitDataKey traitDataKey);

        Task SavePlotData(double value, TraitDataKey traitDataKey);

        Task SavePlotData(int value, TraitDataKey traitDataKey);

        Task DeletePlotData(TraitDataKey traitDataKey);

        Task SaveCycleData(double value, TraitDataKey traitDataKey, int cycle);

        Task SaveSubCycleData(double value, TraitDataKey traitDataKey, int cycle, int subCycle);

        /// <summary>
        /// Gives plain DateTime values. Wrapping one in a RepetitiveId drops its time of day, so
        /// 3:15 PM on a date becomes midnight of that date.
        /// </summary>
        Task<IReadOnlyList<DateTime>> GetRepetitiveIds(string repetitiveTraitName, bool includeToday);

        Task<bool> HasAnyGrainGageData(PlotKey plotKey);

        /// <summary>
        /// A RepetitiveId argument converts implicitly to DateTime? and so selects this overload;
        /// RepetitiveId.None arrives as null.
        /// </summary>
        Task<bool> HasAnyGrainGageData(PlotKey plotKey, DateTime? repetitiveId);

        /// <summary>
        /// Quick notes and observers are stored per plot and repeat day. Pass RepetitiveId.None for
        /// a trait that is not repetitive, and RepetitiveId.Today for the current date.
        /// </summary>
        Task<string> GetQuickNote(PlotKey plotKey, RepetitiveId repetitiveId);

        Task SaveQuickNote(string note, PlotKey plotKey, RepetitiveId repetitiveId);

        Task DeleteQuickNote(PlotKey plotKey, RepetitiveId repetitiveId);

        Task<int?> GetObserverForPlot(PlotKey plotKey, RepetitiveId repetitiveId);

        Task SetObserverForPlot(PlotKey plotKey, int observer, RepetitiveId repetitiveId);

        Task<IReadOnlyList<Template>> GetAllTemplates();

        Task<Template> GetTemplate(string templateName);

        Task SaveTemplate(Template template);

        Task SetCurrentTemplateName(string templateName);

        Task SetCurrentCollectionMode(CollectionMode? collectionMode);

        Task SetCurrentMoistureCurveName(string moistureCurveName);

        Task<IReadOnlyList<ExecutedNavigationData>> GetExecutedNavigations();

        Task AddOrUpdateExecutedNavigations(ExecutedNavigationData executedNavigationData);
    }
}
