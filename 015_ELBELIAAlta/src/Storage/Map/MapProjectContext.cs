using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.System;

namespace ELBELIA.Alta.Storage.Map
{
    /// <summary>
    /// The context of an open map project: the whole map's bounds and the attached sub-map, if any.
    /// </summary>
    public class MapProjectContext : MapContext
    {
        public MapProjectContext(string mapName, MapSize mapSize, MapType mapType)
            : base(mapName, mapSize, mapType)
        {
        }

        public MapProjectContext(string mapName, MapSize mapSize, MapType mapType, SystemMapInfo systemMapInfo)
            : base(mapName, mapSize, mapType)
        {
            SystemMapInfo = systemMapInfo;
            Identifier = systemMapInfo?.MapProjectIdentifier;
        }

        public SystemMapInfo SystemMapInfo { get; }

        /// <summary>
        /// False for a cloud project that is not downloaded to this device.
        /// </summary>
        public bool IsAvailable => SystemMapInfo is not SystemCloudMapInfo { IsDownloaded: false };

        public new SubMapContext SubMapContext => (SubMapContext)SubmapContext;
    }

    /// <summary>
    /// A sub-map's context: its inclusive bounds in absolute map positions and its identifier.
    /// </summary>
    public class SubMapContext : MapContext
    {
        public SubMapContext(string mapName, MapSize mapSize, MapType mapType)
            : base(mapName, mapSize, mapType)
        {
        }

        public new SubMapIdentifier Identifier => MapName;
    }
}
