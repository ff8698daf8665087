/*
 * Converts between SubMap table rows and SystemSubMapInfo objects using fixed column positions:
 * name 0, owning map name 1, creation date 2, description 3. Rows are identified by the pair of
 * sub map name and owning map name through the composite primary key. The owning-map index lets
 * SqlCeSystemDatabase list every sub map of one map. ConvertRecord reads a row; FillRecord checks
 * the object and writes every column.
 */
using System;
using System.Data;
using ELBELIA.Alta.Map;
using ELBELIA.Alta.Storage.Properties;
using JS.Common.Data;
using JS.Common.Data.SqlCe;

namespace ELBELIA.Alta.Storage.System.SqlCe
{
  public class SystemSubMapTable
  {
    /// <summary>
    /// Its key values are supplied as sub map name then owning map name, matching the column order.
    /// </summary>
    public static readonly string PrimaryKey = "PK_SubMap_NameOwner";
    public static readonly string OwningMapIndex = "IDX_Owning_Map";
    public static readonly string TableName = "SubMap";

    public SystemSubMapInfo ConvertRecord(IDataRecord record)
    {
      if (record == null)
        throw new ArgumentNullException("record");

      string name = DbDataHandler.GetString(NameOrdinal, record);
      string owningMapName = DbDataHandler.GetString(OwningMapNameOrdinal, record);
      DateTime creationDate = DbDataHandler.GetDateTime(CreationDateOrdinal, record);
      string description = DbDataHandler.GetString(DescriptionOrdinal, record);

      return new SystemSubMapInfo(name, owningMapName){CreationDate=creationDate, Description = description};
    }

    public void FillRecord(ISettableRecord record, SystemSubMapInfo subMapInfo)
    {
      if (record == null)
        throw new ArgumentNullException("record");
      if (subMapInfo == null)
        throw new ArgumentNullException("subMapInfo");

      // The date is checked before any column is written, so a rejected sub map leaves the record
      // unchanged.
      if (!DbDataHandler.IsValidDateTime(subMapInfo.CreationDate))
        throw new StorageException("The creation date for the sub map is not valid.");

      record.SetString(NameOrdinal, subMapInfo.Name);
      record.SetString(OwningMapNameOrdinal, subMapInfo.MapName);
      record.SetString(DescriptionOrdinal, subMapInfo.Description);
      // Sub-second precision is dropped, so 08:00:05.999 is stored as 08:00:05. The rebuilt value
      // also has DateTimeKind.Unspecified.
      DateTime creationDate = new DateTime(subMapInfo.CreationDate.Year, subMapInfo.CreationDate.Month, subMapInfo.CreationDate.Day,
        subMapInfo.CreationDate.Hour, subMapInfo.CreationDate.Minute, subMapInfo.CreationDate.Second);
      record.SetDateTime(CreationDateOrdinal, creationDate);
    }

    private const int CreationDateOrdinal = 2;
    private const int DescriptionOrdinal = 3;
    private const int OwningMapNameOrdinal = 1;
    private const int NameOrdinal = 0;
  }
}
