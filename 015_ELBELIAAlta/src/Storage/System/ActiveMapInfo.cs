/*
 * Pairs a map identifier with a sub-map identifier, built either from SystemMapInfo and
 * SystemSubMapInfo records or from identifiers given directly. Only the first constructor fills
 * MapInfo and SubMapInfo, and with a null mapInfo its map identifier comes out null.
 */
using DorneBex.Core.IO;

namespace ELBELIA.Alta.Storage.System
{
    public class ActiveMapInfo
    {
        public ActiveMapInfo(SystemMapInfo mapInfo, SystemSubMapInfo subMapInfo)
        {
            MapInfo = mapInfo;
            SubMapInfo = subMapInfo;
            // A map of the older store is known by its file.
            MapIdentifier = mapInfo?.MapProjectIdentifier ?? (string.IsNullOrEmpty(mapInfo?.Path) ? null : MapProjectIdentifier.ForLegacyFile(new FilePath(mapInfo.Path)));
            // A null sub-map record becomes SubMapIdentifier.None, so SubMapIdentifier is never
            // null on this path.
            SubMapIdentifier = subMapInfo == null ? SubMapIdentifier.None : new SubMapIdentifier(subMapInfo.Name);
        }

        /// <summary>
        /// MapInfo and SubMapInfo stay null here, so callers must not assume the records exist.
        /// </summary>
        public ActiveMapInfo(MapProjectIdentifier mapIdentifier, SubMapIdentifier subMapIdentifier)
        {
            MapIdentifier = mapIdentifier;
            SubMapIdentifier = subMapIdentifier;
        }

        public MapProjectIdentifier MapIdentifier { get; }
        public SubMapIdentifier SubMapIdentifier { get; }
        public SystemMapInfo MapInfo { get; private set; }
        public SystemSubMapInfo SubMapInfo { get; private set; }

    }
}
