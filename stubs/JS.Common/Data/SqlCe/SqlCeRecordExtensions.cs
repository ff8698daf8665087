// Stand-in for the maker's JS.Common.Data.SqlCe: SQL Server Compact cursor rows as ISettableRecord.
using System.Data.SqlServerCe;

namespace JS.Common.Data.SqlCe
{
    public static class SqlCeRecordExtensions
    {
        public static SettableRecord ToSettableRecord(this SqlCeResultSet resultSet)
        {
            return new SettableRecord(resultSet, resultSet.SetValue);
        }

        public static SettableRecord ToSettableRecord(this SqlCeUpdatableRecord record)
        {
            return new SettableRecord(record, record.SetValue);
        }
    }
}
