/*
 * Declares what a map management service adds on top of providing map buttons. It checks whether a
 * map can be exported and creates exporters, takes part in deleting and copying maps, and can veto
 * a deletion. Priority ranks it among its peers, and it is disposable.
 */
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.ViewModels;
using ELBELIA.Plugins.Services;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.Plugins;

public interface IPrioritizedMapManagementService : IMapButtonProvider, IDisposable
{
    /// <summary>
    /// Its rank among the map management services.
    /// </summary>
    int Priority { get; }

    Task<bool> CanExport(IMapStorageAccess mapStorageAccess, IReadOnlyList<SpatialAttribute> exportAttributes, string? exportFilepath, bool includeAdvancedData);

    IMapExporter CreateExporter(IMapStorageAccess mapStorageAccess, SubMapIdentifier subMapIdentifier, IList<SpatialAttribute> exportAttributes, ILoggerFactory loggerFactory, bool includeCycleData = false);

    /// <summary>
    /// Set preventDelete to true to veto the deletion.
    /// </summary>
    Task OnDeleteMap(MapInfoViewModel selectedMap, ref bool preventDelete);

    Task OnMapCopy(MapInfo copiedMapInfo, IGeoMapStorage copiedMapStorage, IGeoMapStorage originalMapStorage);
}
