using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Storage.Map
{
    /// <summary>
    /// Creates and opens map files of one format.
    /// </summary>
    public interface IMapFactory
    {
        IMapStorage CreateMap(MapInfo mapInfo, string file);

        IMapStorage OpenMap(string file);

        IMapStorage OpenMap(string file, string subMapName);
    }
}
