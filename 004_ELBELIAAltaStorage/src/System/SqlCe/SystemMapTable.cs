/*
 * Converts between Map table rows and SystemMapInfo objects using fixed column positions: name 0,
 * creation date 1, description 2, path 3. ConvertRecord builds an object from a row read by
 * SqlCeSystemDatabase. FillRecord checks the object and writes its values into a row that is about
 * to be inserted or updated. The primary key and table names are used by the database class to
 * seek rows by map name.
 */
using System;
using System.Data;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Properties;
using JS.Common.Data;
using JS.Common.Data.SqlCe;

namespace ELBELIA.Alta.Storage.System.SqlCe
{
  public class SystemMapTable
  {
    public static readonly string PrimaryKey = "PK_Map_Name";
    public static readonly string TableName = "Map";

    public SystemMapInfo ConvertRecord(IDataRecord record)
    {
      if (record == null)
        throw new ArgumentNullException("record");

      string name = DbDataHandler.GetString(NameOrdinal, record);
      DateTime creationDate = DbDataHandler.GetDateTime(CreationDateOrdinal, record);
      string description = DbDataHandler.GetString(DescriptionOrdinal, record);
      string path = DbDataHandler.GetString(PathOrdinal, record);

      return new SystemMapInfo(name, path){CreationDate=creationDate, Description = description};
    }

    public void FillRecord(ISettableRecord record, SystemMapInfo mapInfo)
    {
      if (record == null)
        throw new ArgumentNullException("record");
      if (mapInfo == null)
        throw new ArgumentNullException("mapInfo");

      // The date is checked before any column is written, so a rejected map leaves the record
      // unchanged.
      if (!DbDataHandler.IsValidDateTime(mapInfo.CreationDate))
        throw new StorageException("The creation date for the map is not valid.");

      record.SetString(NameOrdinal, mapInfo.Name);
      record.SetString(DescriptionOrdinal, mapInfo.Description);
      record.SetString(PathOrdinal, mapInfo.Path);
      // Sub-second precision is dropped, so 10:15:30.750 is stored as 10:15:30. The rebuilt value
      // also has DateTimeKind.Unspecified.
      DateTime creationDate = new DateTime(mapInfo.CreationDate.Year, mapInfo.CreationDate.Month, mapInfo.CreationDate.Day,
        mapInfo.CreationDate.Hour, mapInfo.CreationDate.Minute, mapInfo.CreationDate.Second);
      record.SetDateTime(CreationDateOrdinal, creationDate);
    }

    private const int CreationDateOrdinal = 1;
    private const int DescriptionOrdinal = 2;
    private const int NameOrdinal = 0;
    private const int PathOrdinal = 3;
  }
}
