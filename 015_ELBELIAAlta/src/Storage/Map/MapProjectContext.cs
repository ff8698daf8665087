using ELBELIA.Alta.Map;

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

        public SubMapIdentifier Identifier => MapName;
    }
}
