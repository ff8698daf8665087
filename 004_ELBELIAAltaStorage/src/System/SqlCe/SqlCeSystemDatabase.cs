/*
 * Stores system-wide data in an embedded SQL Server Compact database: maps, sub maps, traits, and
 * the current map and sub map selection. Each table has a mapper that converts between rows and
 * objects. Each operation opens a table-direct command and seeks rows through a primary key or
 * index, or walks the whole table. Writes then insert or edit the row inside ExecuteInTransaction.
 * The selection lives in the first row of the Active table, and that row is created when missing.
 * Deleting the selected map or sub map clears the selection, and GetActiveMapInfo also clears
 * names that no longer resolve. Trait saves, trait deletes and selection changes raise events once
 * their transaction returns.
 */
using System;
using System.Collections.ObjectModel;
using System.Data.SqlServerCe;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Map;
using ELBELIA.Alta.Storage.Map.SqlCe;
using ELBELIA.Alta.Storage.Properties;
using JS.Common.Data;
using JS.Common.Data.Schema;
using JS.Common.Data.SqlCe;

namespace ELBELIA.Alta.Storage.System.SqlCe
{
  /// <summary>
  /// An embedded database tailored ot the needs of system data storage.
  /// </summary>
  public class SqlCeSystemDatabase : SqlCeDatabase
  {
    #region Construction - Destruction
    /// <summary>
    /// Initializes a new instance of the SqlCeSystemDatabase class.
    /// </summary>
    /// <param name="fileName">The name of the file that backs the database.</param>
    public SqlCeSystemDatabase(string fileName)
      : base(fileName)
    {
    }

    /// <summary>
    /// Closes the database.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This method logically closes the database. Once closed it is not possible to further access the database. This method
    /// gives an opportunity to the derived storage class to perform needed cleanup.
    /// </para>
    /// </remarks>
    public override void Close()
    {
      // Closing ends in the same base-class dispose, so Close and Dispose release the same
      // resources.
      base.Dispose();
    }
    #endregion

    #region ISystemStorage Members
    /// <summary>
    /// Deletes the indicated map.
    /// </summary>
    /// <param name="mapName">The name of the map to delete.</param>
    /// <exception cref="ArgumentNullException"><paramref name="mapName"/> is null.</exception>
    /// <remarks>
    /// <para>
    /// This method deletes the indicated map. Deleting a map that does not exist has no effect.
    /// </para>
    /// </remarks>
    public void DeleteMap(string mapName)
    {
      // Empty names are rejected as well as null ones, and both throw ArgumentNullException.
      if (string.IsNullOrEmpty(mapName))
        throw new ArgumentNullException("mapName");

      // The selection is read before the transaction starts. This call can itself write to the
      // Active table, either by inserting a blank row or by clearing stale names.
      ActiveMapInfo activeMapInfo = GetActiveMapInfo();
      // Only the map name is compared. When it matches, the whole selection, including any sub
      // map, is cleared after the row is removed.
      bool deletingActiveMap = activeMapInfo != null && (activeMapInfo.MapInfo != null && mapName.Equals(activeMapInfo.MapInfo.Name));

      Action action = () =>
                      {
                        using (SqlCeCommand command = GetTableDirectCommand())
                        using (SqlCeResultSet records = GetMatchingResultSet(command, SystemMapTable.TableName, SystemMapTable.PrimaryKey, mapName))
                        {
                          // A primary-key seek yields at most one row. When no map has this name,
                          // nothing is deleted and no error is raised.
                          if (records.Read())
                            DeleteRecord(records);
                        }

                        // Clearing happens inside the action, after the delete step. SetCurrentMap
                        // also raises CurrentMapChanged.
                        if (deletingActiveMap)
                          SetCurrentMap(string.Empty, string.Empty);
                      };

      ExecuteInTransaction(action);
    }

    public void DeleteSubMap(string mapName, string subMapName)
    {
      if (string.IsNullOrEmpty(mapName))
        throw new ArgumentNullException("mapName");

      if (string.IsNullOrEmpty(subMapName))
        throw new ArgumentNullException("subMapName");

      ActiveMapInfo activeMapInfo = GetActiveMapInfo();
      // Both the sub map name and the owning map name are compared with the active selection.
      bool deletingActiveSubMap = activeMapInfo != null && (activeMapInfo.SubMapInfo != null && subMapName.Equals(activeMapInfo.SubMapInfo.Name))
                                  && (activeMapInfo.MapInfo != null && mapName.Equals(activeMapInfo.MapInfo.Name));

      Action action = () =>
                      {
                        using (SqlCeCommand command = GetTableDirectCommand())
                        using (SqlCeResultSet records = GetMatchingResultSet(command, SystemSubMapTable.TableName, SystemSubMapTable.PrimaryKey, subMapName, mapName))
                        {
                          if (records.Read())
                            DeleteRecord(records);
                        }

                        // Both names are reset, so deleting the selected sub map also leaves no
                        // map selected.
                        if (deletingActiveSubMap)
                          SetCurrentMap(string.Empty, string.Empty);
                      };

      ExecuteInTransaction(action);
    }

    public void DeleteTrait(string traitName)
    {
      if (string.IsNullOrEmpty(traitName))
        throw new ArgumentNullException("traitName");

      Action action = () =>
                      {
                        using (SqlCeCommand command = GetTableDirectCommand())
                        using (SqlCeResultSet records = GetMatchingResultSet(command, TraitTableMapper.TableName, TraitTableMapper.PrimaryKey, traitName))
                        {
                          if (records.Read())
                            DeleteRecord(records);
                        }
                      };
      ExecuteInTransaction(action);
      // The event is raised only if the transaction call returned without throwing. It is raised
      // even when no trait had this name.
      TraitDeleted?.Invoke(this, new TraitDeletedEventArgs(traitName));
    }

    public event EventHandler<TraitDeletedEventArgs> TraitDeleted;

    public ActiveMapInfo GetActiveMapInfo()
    {
      string activeMapName;
      string activeSubMapName;

      using (SqlCeCommand command = GetTableDirectCommand())
      using (SqlCeResultSet records = GetResultSetForTable(command, SystemActiveTable.TableName))
      {
        // An empty Active table gets a blank row first, so the reads below always have a row to
        // work with.
        if (!records.Read())
        {
          SqlCeUpdatableRecord record = GetUpdatableRecord(records);
          InsertUpdatableRecord(records, record);
        }

        activeMapName = _activeTable.GetActiveMapName(records);
        activeSubMapName = _activeTable.GetActiveSubMapName(records);
      }

      // Example: Active holds ("Field1", "North"). If map Field1 or its sub map North no longer
      // exists, the selection is reset to empty strings and null is returned. If the sub map name
      // is empty, the result has a null sub map.
      if (!string.IsNullOrEmpty(activeMapName))
      {
        // These lookups run after the Active result set has been disposed, so each one opens its
        // own command.
        SystemMapInfo activeMap = GetMap(activeMapName);
        if (activeMap == null)
        {
          SetCurrentMap(string.Empty, string.Empty);
          return null;
        }

        SystemSubMapInfo activeSubMap = null;
        if (!string.IsNullOrEmpty(activeSubMapName))
        {
          activeSubMap = GetSubMap(activeMapName, activeSubMapName);
          if (activeSubMap == null)
          {
            SetCurrentMap(string.Empty, string.Empty);
            return null;
          }
        }

        return new ActiveMapInfo(activeMap, activeSubMap);
      }

      // An empty or null active map name means nothing is selected, whatever the sub map column
      // holds.
      return null;
    }

    public Collection<SystemMapInfo> GetAllMaps()
    {
      Collection<SystemMapInfo> results = new Collection<SystemMapInfo>();

      using (SqlCeCommand command = GetTableDirectCommand())
      using (SqlCeResultSet records = GetResultSetForTable(command, SystemMapTable.TableName))
      {
        while (records.Read())
        {
          // Each row is converted by the map mapper. An empty table gives an empty collection, not
          // null.
          results.Add(_mapTable.ConvertRecord(records));
        }
      }

      return results;
    }

    public Collection<Trait> GetAllTraits()
    {
      Collection<Trait> results = new Collection<Trait>();

      using (SqlCeCommand command = GetTableDirectCommand())
      using (SqlCeResultSet records = GetResultSetForTable(command, TraitTableMapper.TableName))
      {
        while (records.Read())
          results.Add(_traitTableMapper.ConvertRecord(records));
      }

      return results;
    }

    /// <summary>
    /// Retrieves information about a specific map.
    /// </summary>
    /// <param name="mapName">The name of the map to retrieve.</param>
    /// <returns>An instance of <see cref="SystemMapInfo"/> providing information about the target map.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="mapName"/> is null.</exception>
    /// <remarks>
    /// <para>
    /// This method retrieves informaiton about a map identified by <paramref name="mapName"/>. If such a map cannot
    /// be found null is returned.
    /// </para>
    /// </remarks>
    public SystemMapInfo GetMap(string mapName)
    {
      if (string.IsNullOrEmpty(mapName))
        throw new ArgumentNullException("mapName");

      using (SqlCeCommand command = GetTableDirectCommand())
      using (SqlCeResultSet records = GetMatchingResultSet(command, SystemMapTable.TableName, SystemMapTable.PrimaryKey, mapName))
      {
        return records.Read() ? _mapTable.ConvertRecord(records) : null;
      }
    }

    public SystemSubMapInfo GetSubMap(string mapName, string subMapName)
    {
      if (string.IsNullOrEmpty(mapName))
        throw new ArgumentNullException("mapName");

      if (string.IsNullOrEmpty(subMapName))
        throw new ArgumentNullException("subMapName");

      using (SqlCeCommand command = GetTableDirectCommand())
      using (SqlCeResultSet records = GetMatchingResultSet(command, SystemSubMapTable.TableName, SystemSubMapTable.PrimaryKey, subMapName, mapName))
      {
        return records.Read() ? _subMapTable.ConvertRecord(records) : null;
      }
    }

    /// <summary>
    /// Unlike GetSubMap, the map name is not checked. The owning-map index is used here, so every
    /// sub map of that map is returned.
    /// </summary>
    public Collection<SystemSubMapInfo> GetSubMaps(string mapName)
    {
      Collection<SystemSubMapInfo> results = new Collection<SystemSubMapInfo>();

      using (SqlCeCommand command = GetTableDirectCommand())
      using (SqlCeResultSet records = GetMatchingResultSet(command, SystemSubMapTable.TableName, SystemSubMapTable.OwningMapIndex, mapName))
      {
        while (records.Read())
          results.Add(_subMapTable.ConvertRecord(records));
      }

      return results;
    }

    public Trait GetTrait(string traitName)
    {
      if (string.IsNullOrEmpty(traitName))
        throw new ArgumentNullException("traitName");

      using (SqlCeCommand command = GetTableDirectCommand())
      using (SqlCeResultSet records = GetMatchingResultSet(command, TraitTableMapper.TableName, TraitTableMapper.PrimaryKey, traitName))
        return records.Read() ? _traitTableMapper.ConvertRecord(records) : null;
    }

    /// <summary>
    /// Saves or updates information about a map.
    /// </summary>
    /// <param name="map">The map to save or update.</param>
    /// <exception cref="ArgumentNullException"><paramref name="map"/> is null.</exception>
    /// <remarks>
    /// <para>
    /// This method saves or updates the information about the indicated map. If the a map of the same name already
    /// exists its data is replaced. If a map of the same name does not exist a new map entry is created.
    /// </para>
    /// </remarks>
    public void SaveMap(SystemMapInfo map)
    {
      if (map == null)
        throw new ArgumentNullException("map");

      Action action = () =>
                      {
                        using (SqlCeCommand command = GetTableDirectCommand())
                        using (SqlCeResultSet records = GetMatchingResultSet(command, SystemMapTable.TableName, SystemMapTable.PrimaryKey, map.Name))
                        {
                          // Is this a new record?
                          if (!records.Read())
                          {
                            // If so, fill a new record and insert it.
                            SqlCeUpdatableRecord record = GetUpdatableRecord(records);
                            // A new row is filled before it is inserted. An existing row is
                            // instead edited in place on the current position of the result set.
                            _mapTable.FillRecord(record.ToSettableRecord(), map);
                            InsertUpdatableRecord(records, record);
                          }
                          else
                          {
                            _mapTable.FillRecord(records.ToSettableRecord(), map);
                          }

                          // Save or update the map.
                          UpdateResultSet(records);
                        }
                      };

      ExecuteInTransaction(action);
    }

    public void SaveSubMap(SystemSubMapInfo subMap)
    {
      if (subMap == null)
        throw new ArgumentNullException("subMap");

      if (string.IsNullOrEmpty(subMap.Name))
        throw new ArgumentException("The sub map's name cannot be null.");

      if (string.IsNullOrEmpty(subMap.MapName))
        throw new ArgumentException("The sub map's owning map name cannot be null.");

      Action action = () =>
                      {
                        using (SqlCeCommand command = GetTableDirectCommand())
                        using (SqlCeResultSet records = GetMatchingResultSet(command, SystemSubMapTable.TableName, SystemSubMapTable.PrimaryKey, subMap.Name, subMap.MapName))
                        {
                          // Is this a new record?
                          if (!records.Read())
                          {
                            // If so, fill a new record and insert it.
                            SqlCeUpdatableRecord record = GetUpdatableRecord(records);
                            _subMapTable.FillRecord(record.ToSettableRecord(), subMap);
                            InsertUpdatableRecord(records, record);
                          }
                          else
                          {
                            _subMapTable.FillRecord(records.ToSettableRecord(), subMap);
                          }

                          // Save or update the map.
                          UpdateResultSet(records);
                        }
                      };

      ExecuteInTransaction(action);
    }

    public void SaveTrait(Trait trait)
    {
      if (trait == null)
        throw new ArgumentNullException("trait");

      Action action = () =>
                      {
                        using (SqlCeCommand command = GetTableDirectCommand())
                        using (SqlCeResultSet records = GetMatchingResultSet(command, TraitTableMapper.TableName, TraitTableMapper.PrimaryKey, trait.Name))
                        {
                          // Is this a new record?
                          if (!records.Read())
                          {
                            SqlCeUpdatableRecord record = GetUpdatableRecord(records);
                            // The third argument is true only for a row being created and false
                            // when an existing row is edited.
                            _traitTableMapper.FillRecord(record.ToSettableRecord(), trait, true);
                            InsertUpdatableRecord(records, record);
                          }
                          else
                          {
                            _traitTableMapper.FillRecord(records.ToSettableRecord(), trait, false);
                          }

                          // Save or update the trait.
                          UpdateResultSet(records);
                        }
                      };

      ExecuteInTransaction(action);
      // Raised only after the transaction call returns. Observers receive the same Trait instance
      // that was saved.
      TraitSaved?.Invoke(this, new TraitSavedEventArgs(trait));
    }

    public event EventHandler<TraitSavedEventArgs> TraitSaved;

    /// <summary>
    /// Neither name is validated. Callers pass empty strings to clear the selection, as the delete
    /// methods and GetActiveMapInfo do.
    /// </summary>
    public void SetCurrentMap(string mapName, string subMapName)
    {
      Action action = () =>
                      {
                        using (SqlCeCommand command = GetTableDirectCommand())
                        using (SqlCeResultSet records = GetResultSetForTable(command, SystemActiveTable.TableName))
                        {
                          // Is this a new record?
                          if (!records.Read())
                          {
                            SqlCeUpdatableRecord record = GetUpdatableRecord(records);
                            InsertUpdatableRecord(records, record);
                          }

                          // Both names are written to the current row, whether it was just
                          // inserted or already existed.
                          _activeTable.SetActiveMap(records.ToSettableRecord(), mapName, subMapName);
                          UpdateResultSet(records);
                        }
                      };
      ExecuteInTransaction(action);
      // Raised after every call, even when the stored names did not change.
      CurrentMapChanged?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler CurrentMapChanged;
    #endregion

    #region Overriden methods
    /// <summary>
    /// The updates form a chain from 1.0 to 1.4, each step run from an embedded script. A new step
    /// needs a pre-update version equal to the last post-update version.
    /// </summary>
    protected override SchemaUpdateList GetAvailableUpdates()
    {
      return new SchemaUpdateList()
             {
               SchemaUpdates = new global::System.Collections.Generic.List<SchemaUpdate>()
                               {
                                 new SchemaUpdate(new SchemaVersion(1, 0), new SchemaVersion(1, 1), DatabaseResource.System1_1),
                                 new SchemaUpdate(new SchemaVersion(1, 1), new SchemaVersion(1, 2), DatabaseResource.System1_2),
                                 new SchemaUpdate(new SchemaVersion(1, 2), new SchemaVersion(1, 3), DatabaseResource.System1_3),
                                 new SchemaUpdate(new SchemaVersion(1, 3), new SchemaVersion(1, 4), DatabaseResource.System1_4)
                               }
             };
    }

    protected override void UpdateSchema(SchemaUpdate update)
    {
      // Only the 1.3 to 1.4 step is special-cased. For every other step, the update is passed to
      // the base unchanged.
      if (update.PreUpdateVersion == new SchemaVersion(1, 3) && update.PostUpdateVersion == new SchemaVersion(1, 4))
      {
        using (SqlCeCommand command = GetTableDirectCommand())
        using (SqlCeResultSet reader = GetResultSetForTable(command, TraitTableMapper.TableName))
        {
          // If the Trait table already has a DisplayName column, the script statement that adds it
          // is removed so the rest of the script can still run.
          if (reader.TryGetOrdinal("DisplayName", out int _))
          {
            // Replace only matches this exact text, including the CRLF and the GO line. If the
            // script differs in any character, it is left unchanged.
            string updateCommand = DatabaseResource.System1_4.Replace("ALTER TABLE [Trait] ADD [DisplayName] nvarchar(50) NULL;\r\nGO", string.Empty);
            update = new SchemaUpdate(new SchemaVersion(1, 3), new SchemaVersion(1, 4), updateCommand);
          }
        }
      }

      base.UpdateSchema(update);
    }

    protected override void VerifyTables()
    {
      // Verification here means applying any pending schema updates.
      if (CanUpdate())
        Update();
    }

    #endregion

    #region Private
    /// <summary>
    /// The active, map and sub map mappers hold only constant ordinals, so a single instance of
    /// each serves every call.
    /// </summary>
    private readonly SystemActiveTable _activeTable = new SystemActiveTable();
    private readonly SystemMapTable _mapTable = new SystemMapTable();
    private readonly SystemSubMapTable _subMapTable = new SystemSubMapTable();
    private readonly TraitTableMapper _traitTableMapper = new TraitTableMapper();
    #endregion
  }
}
