/*
 * Maps rows of the Settings table, which pairs a setting name with an optional reference to a
 * StringData row. FillRecord writes a row, GetStringDataId reads the reference back, and
 * GetTableSchema gives the SQL that builds the table and its keys.
 */
using System;
using System.Collections.Generic;
using System.Data;
using JS.Common.Data;
using JS.Common.Data.SqlCe;

namespace ELBELIA.Alta.Storage.Map.SqlCe {

  public class SettingsTableMapper {

    /// <summary>
    /// Ordinals follow the CREATE TABLE column order: Name is 0 and StringDataId is 1.
    /// </summary>
    private const int NameOrdinal = 0;
    private const int StringDataIdOrdinal = 1;

    public static readonly string PrimaryKey = "PK_Settings_Name";
    public static readonly string TableName = "Settings";

    public void FillRecord (ISettableRecord record, string name,
        Guid? stringId) {
      record.SetString(NameOrdinal, name);
      // A null id is written as null, so the setting has no linked string data.
      if (stringId != null)
        record.SetGuid(StringDataIdOrdinal, stringId.Value);
      else
        record.SetValue(StringDataIdOrdinal, null);
    }

    public Guid? GetStringDataId (IDataRecord record) {
      return DbDataHandler.GetNullableGuid(StringDataIdOrdinal, record);
    }

    public static IList<string> GetTableSchema () {
      // Statements run in list order; the foreign key needs StringData to exist first, and
      // deleting a StringData row deletes its settings.
      return new List<String>() {
          "CREATE TABLE [Settings] (" +
              "[Name] nvarchar(50) NOT NULL, " +
              "[StringDataId] uniqueidentifier NULL" +
          ");",
          "ALTER TABLE [Settings] ADD CONSTRAINT [PK_Settings_Name] " +
              "PRIMARY KEY ([Name]);",
          "ALTER TABLE [Settings] ADD CONSTRAINT " +
              "[FK_Settings_StringDataId] FOREIGN KEY ([StringDataId]) " +
              "REFERENCES [StringData]([Id]) " +
              "ON DELETE CASCADE ON UPDATE CASCADE;"
      };

    }

  }

}
