/*
 * Creates a new system database from the embedded schema script, or opens an existing one. The
 * script is split on "GO" into separate queries on first use and cached for later creations.
 * CreateSystemData creates and then opens the database. OpenSystemData opens an existing file
 * without running any schema queries.
 */
using System.Text.RegularExpressions;
using ELBELIA.Alta.Storage.Properties;
using JS.Common.Data;
using JS.Common.Data.SqlCe;

namespace ELBELIA.Alta.Storage.System.SqlCe
{
  public class SqlCeSystemFactory
  {
    public SqlCeSystemDatabase CreateDatabase(string file)
    {
      if (_queries == null)
        _queries = Regex.Split(DatabaseResource.SystemDataSchema, "GO");
      
      return _creator.CreateDatabase<SqlCeSystemDatabase>(file, _queries);
    }

    public SqlCeSystemDatabase CreateSystemData(string file)
    {
      SqlCeSystemDatabase database = CreateDatabase(file);
      database.Open();
      return database;
    }

    public SqlCeSystemDatabase OpenSystemData(string file)
    {
      SqlCeSystemDatabase database = new SqlCeSystemDatabase(file);
      database.Open();
      return database;
    }

    #region Private
    private readonly SqlCeDatabaseCreator _creator = new SqlCeDatabaseCreator();
    private string[] _queries;
    #endregion
  }
}
