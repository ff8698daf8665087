/*
 * Writes and reads the plot id and string-data reference of a QuickNote row by fixed ordinals.
 */
using System;
using System.Data;
using System.Data.SqlServerCe;
using JS.Common.Data;
using JS.Common.Data.SqlCe;

namespace ELBELIA.Alta.Storage.Map.SqlCe
{
    public class QuickNoteTableMapper
    {
        public static readonly string PrimaryKey = "PK_QuickNote_Id";

        public static readonly string TableName = "QuickNote";

        private const int PlotIdOrdinal = 0;

        private const int StringDataIdOrdinal = 1;

        /// <summary>
        /// Sets the plot id, then delegates to the one-argument overload. That overload alone can
        /// update just the string reference on an existing row.
        /// </summary>
        public void FillRecord(ISettableRecord record, Guid plotId, Guid? stringDataId)
        {
            record.SetGuid(PlotIdOrdinal, plotId);
            FillRecord(record, stringDataId);
        }

        /// <summary>
        /// A null id stores a database null, and the early return skips the Guid write.
        /// </summary>
        public void FillRecord(ISettableRecord record, Guid? stringDataId)
        {
            if (!stringDataId.HasValue)
            {
                record.SetValue(StringDataIdOrdinal, null);
                return;
            }
            record.SetGuid(StringDataIdOrdinal, stringDataId.Value);
        }

        public Guid? GetStringDataId(IDataRecord record)
        {
            return DbDataHandler.GetNullableGuid(StringDataIdOrdinal, record);
        }
    }
}
