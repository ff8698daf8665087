/*
 * Adds map lifecycle hooks to a map button provider: a callback after a copy, a say in deletion,
 * an export check and an exporter factory.
 */
using System.Collections.Generic;
using ELBELIA.Plugins.Services;
using ELBELIA.Plugins.Hosting;
using JS.Common.Logging;
using ELBELIA.Alta;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Spatial;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.ViewModels;

namespace ELBELIA.Plugins.Services
{
    public interface IMapManagementService : IMapButtonProvider
    {
        void OnMapCopy(MapInfo copiedMapInfo, string copiedMapPath, IMapStorage copiedMapStorage, IMapStorage originalMapStorage);

        /// <summary>
        /// preventDelete is passed by ref, so the service sees the flag's current value and can
        /// change it for the caller.
        /// </summary>
        void OnDeleteMap(IMapInfoViewModel selectedMap, ref bool preventDelete);

        bool CanExport(IMapStorage mapStorage, IReadOnlyList<SpatialAttribute> exportAttributes, string exportFilepath, bool includeAdvancedData);

        IMapExporter CreateExporter(IMapStorage mapStorage, string subMapName, IList<SpatialAttribute> exportAttributes, ILogger logger, bool includeCycleData = false);
    }
}
