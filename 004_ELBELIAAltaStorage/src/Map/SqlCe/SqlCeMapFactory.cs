using ELBELIA.Alta.Map;

using JS.Common.Data.SqlCe;

namespace ELBELIA.Alta.Storage.Map.SqlCe
{
    /// <summary>
    /// Provides methods to create and open maps that are stored in a
    /// SQL Server Compact database.
    /// </summary>
    public class SqlCeMapFactory :
        IMapFactory
    {
        #region Fields

        /// <summary>
        /// Null until SetSqlCeConnectionParameters is called, and while null the database keeps its
        /// own connection parameters.
        /// </summary>
        private SqlCeConnectionParameters _sqlCeParameters;

        #endregion Fields

        #region Methods

        #region IMapFactory Members

        /// <summary>
        /// Creates a new map in the specified file.
        /// </summary>
        /// <param name="mapInfo">
        /// A <see cref="MapInfo"/> describing the map's dimensions. When this method returns, the
        /// map information will be stored with the map.
        /// </param>
        /// <param name="file">The path and name of the file.</param>
        /// <returns>An <see cref="IMapStorage"/> that provides access to the map.</returns>
        public IMapStorage CreateMap(MapInfo mapInfo, string file)
        {
            // Create makes the new database file. The map information is stored once it is open.
            var database = SqlCeMapDatabase.Create(file);

            // The parameters have to be assigned before Open so that the connection is built with
            // them.
            if (_sqlCeParameters != null)
            {
                database.ConnectionParameters = _sqlCeParameters;
            }

            database.Open();
            database.UpdateMapInfo(mapInfo);

            return database;
        }

        /// <summary>
        /// Opens an existing map in a file.
        /// </summary>
        /// <param name="file">The path and name of the file containing the map.</param>
        /// <returns>An <see cref="IMapStorage"/> that provides access to the map.</returns>
        public IMapStorage OpenMap(string file)
        {
            // This only wraps the file. Nothing is read or connected until Open is called.
            var database = new SqlCeMapDatabase(file);

            if (_sqlCeParameters != null)
            {
                database.ConnectionParameters = _sqlCeParameters;
            }

            database.Open();

            return database;
        }

        /// <summary>
        /// Opens an existing sub-map in a file.
        /// </summary>
        /// <param name="file">The path and name of the file containing the sub-map.</param>
        /// <param name="subMapName">The name of the sub-map to open.</param>
        /// <returns>An <see cref="IMapStorage"/> that provides access to the map.</returns>
        /// <remarks>
        /// This method is not yet implemented. SQL CE does not currently have a use for it.
        /// </remarks>
        public IMapStorage OpenMap(string file, string subMapName)
        {
            // The sub-map name is ignored, so the whole map file is opened.
            return OpenMap(file);
        }

        #endregion IMapFactory Members

        /// <summary>
        /// Sets parameters used to control behavior of the map file when using SQL CE.
        /// </summary>
        /// <param name="parameters">The new connection parameters to use.</param>
        public void SetSqlCeConnectionParameters(SqlCeConnectionParameters parameters)
        {
            // Only maps created or opened after this call pick up the new parameters. Passing null
            // restores the database defaults.
            _sqlCeParameters = parameters;
        }

        #endregion Methods
    }
}
