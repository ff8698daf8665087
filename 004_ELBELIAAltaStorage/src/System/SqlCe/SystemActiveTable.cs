/*
 * Reads and writes the selected map and sub map names in the Active table row, at columns 0 and 1.
 * SqlCeSystemDatabase uses it for the current selection, where empty strings mean that nothing is
 * selected.
 */
using System.Data;
using JS.Common.Data;
using JS.Common.Data.SqlCe;

namespace ELBELIA.Alta.Storage.System.SqlCe
{
  public class SystemActiveTable
  {
    public static readonly string TableName = "Active";

    public string GetActiveMapName(IDataRecord record)
    {
      return DbDataHandler.GetString(ActiveMapNameOrdinal, record);
    }

    public string GetActiveSubMapName(IDataRecord record)
    {
      return DbDataHandler.GetString(ActiveSubMapNameOrdinal, record);
    }

    public void SetActiveMap(ISettableRecord record, string mapName, string subMapName)
    {
      // Both names are always written together, so the sub map name can never refer to a different
      // map than the one stored alongside it.
      record.SetString(ActiveMapNameOrdinal, mapName);
      record.SetString(ActiveSubMapNameOrdinal, subMapName);
    }

    private const int ActiveMapNameOrdinal = 0;
    private const int ActiveSubMapNameOrdinal = 1;
  }
}
