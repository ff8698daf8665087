namespace ELBELIA.Alta.Storage.System
{
    /// <summary>
    /// Pairs a map with one of its sub-maps; neither is checked for null.
    /// </summary>
    public class ActiveMapInfo
    {
        public ActiveMapInfo(SystemMapInfo mapInfo, SystemSubMapInfo subMapInfo)
        {
            MapInfo = mapInfo;
            SubMapInfo = subMapInfo;
        }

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
