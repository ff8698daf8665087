/*
 * Map-wide collection mode and moisture curve name, plus per-plot cycle count, flush count and
 * observer. These are read by PlotKey, but cycle counts and observers are written through a whole
 * Plot.
 */
using ELBELIA.Alta.Map;
using ELBELIA.Devices;

namespace ELBELIA.Alta.Storage.Map
{
    /// <summary>
    /// State of the collection (harvest) run on a map.
    /// </summary>
    public interface ICollectionStorage
    {
        void ClearCollectionInfo();

        CollectionMode? GetCurrentCollectionMode();

        string GetCurrentMoistureCurveName();

        int? GetCycleCount(PlotKey plotKey);

        int? GetFlushCount(PlotKey plotKey);

        int? GetObserverForPlot(PlotKey plotKey);

        void IncrementCycleCount(Plot plot, bool flush);

        void SetCurrentCollectionMode(CollectionMode? collectionMode);

        void SetCurrentMoistureCurveName(string moistureCurveName);

        void SetObserverForPlot(Plot plot, int observer);
    }
}
