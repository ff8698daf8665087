/*
 * Combines the trait, identifier, collection and setting stores with map-level members into the
 * synchronous interface of one map file. Plots are addressed either by PlotKey or by a sequence
 * number within a NavigationOrder. GetPlotKey and GetSequenceNumber translate between the two.
 * GeoMapStorageAdapter wraps this interface for task-based callers.
 */
using System;
using System.Collections.Generic;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Navigation;
using ELBELIA.Devices;

namespace ELBELIA.Alta.Storage.Map
{
    /// <summary>
    /// The store of one map file: its info, sub-maps, plots, traits, identifiers, templates,
    /// notes, settings and collection state.
    /// </summary>
    public interface IMapStorage : ITraitStorage, IIdentifierStorage, ICollectionStorage, IMapSettingStore, IDisposable
    {
        void AddOrUpdateExecutedNavigation(ExecutedNavigationData executedNavigationData);

        /// <summary>
        /// Paired with CommitTransaction. The interface has no rollback, so a begun transaction can
        /// only be committed. GeoMapStorageAdapter.DoInTransaction calls this only for the
        /// outermost call per key.
        /// </summary>
        void BeginTransaction();

        void CommitTransaction();

        void Compact();

        void DeleteLicense();

        void DeletePlot(PlotKey plotKey);

        void DeleteQuickNote(PlotKey plotKey);

        void DeleteSubMapInfo(string name);

        void DeleteTemplate(string templateName);

        IList<SubMapInfo> GetAllSubMapInfo();

        IList<Template> GetAllTemplates();

        Template GetCurrentTemplate();

        IList<ExecutedNavigationData> GetExecutedNavigations();

        int GetLastSequenceNumber(NavigationOrder navigationOrder);

        AltaLicense GetLicense();

        MapInfo GetMapInfo();

        Plot GetPlot(PlotKey plotKey);

        Plot GetPlot(int sequenceNumber, NavigationOrder navigationOrder);

        PlotKey GetPlotKey(int sequenceNumber, NavigationOrder navigationOrder);

        IList<PlotKey> GetPlotsInSequenceOrder(NavigationOrder navigationOrder);

        string GetQuickNote(PlotKey plotKey);

        int? GetSequenceNumber(PlotKey key, NavigationOrder navigationOrder);

        IList<int> GetSequenceNumbersForSubMap(SubMapInfo submapInfo, NavigationOrder navigationOrder);

        SubMapInfo GetSubMapInfo(string subMapName);

        Template GetTemplate(string templateName);

        bool HasQuickNote(PlotKey plotKey);

        void Open();

        void SavePlot(Plot plot);

        /// <summary>
        /// The bulk form of SavePlot. As in the bulk identifier save, progressHandler carries no
        /// amount.
        /// </summary>
        void SavePlots(IEnumerable<Plot> plots, Action progressHandler);

        void SaveQuickNote(string note, PlotKey plotKey);

        void SaveSubMapInfo(SubMapInfo subMapInfo);

        void SaveTemplate(Template template);

        void SetCurrentTemplateName(string templateName);

        void SetLicense(AltaLicense license);

        /// <summary>
        /// Takes a Plot rather than a key. GeoMapStorageAdapter loads the plot first and faults
        /// when the key has none.
        /// </summary>
        void SetSequenceNumber(Plot plot, NavigationOrder navigationOrder);

        void UpdateMapInfo(MapInfo mapInfo);
    }
}
