using ELBELIA.Alta.Map;

namespace ELBELIA.Alta.Storage.Map.SQLite
{
    public class SQLiteMapFactory : IMapFactory
    {
        public IMapStorage CreateMap(MapInfo mapInfo, string file)
        {
            // Creating and opening both go through SQLiteMapDatabase.Create with only the file, so
            // mapInfo is not passed on.
            return SQLiteMapDatabase.Create(file);
        }

        public IMapStorage OpenMap(string file)
        {
            return SQLiteMapDatabase.Create(file);
        }

        public IMapStorage OpenMap(string file, string subMapName)
        {
            // subMapName is not used; every sub-map name opens the same file.
            return this.OpenMap(file);
        }
    }
}
