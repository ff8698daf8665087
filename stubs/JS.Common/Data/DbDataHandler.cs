// Stand-in for the maker's JS.Common.Data: typed reads of record columns, with the values used for
// a stored null (string null, numbers MinValue, double NaN, DateTime.MinValue, bool false).
using System;
using System.Data;

namespace JS.Common.Data
{
    public static class DbDataHandler
    {
        private static readonly DateTime MinSqlDate = new DateTime(1753, 1, 1);
        private static readonly DateTime MaxSqlDate = new DateTime(9999, 12, 31, 23, 59, 59);

        public static bool IsValidDateTime(DateTime value)
        {
            return value >= MinSqlDate && value <= MaxSqlDate;
        }

        public static string GetString(int ordinal, IDataRecord record)
        {
            return record.IsDBNull(ordinal) ? null : record.GetString(ordinal);
        }

        public static short GetInt16(int ordinal, IDataRecord record)
        {
            return record.IsDBNull(ordinal) ? short.MinValue : record.GetInt16(ordinal);
        }

        public static int GetInt32(int ordinal, IDataRecord record)
        {
            return record.IsDBNull(ordinal) ? int.MinValue : record.GetInt32(ordinal);
        }

        public static double GetDouble(int ordinal, IDataRecord record)
        {
            return record.IsDBNull(ordinal) ? double.NaN : record.GetDouble(ordinal);
        }

        public static bool GetBoolean(int ordinal, IDataRecord record)
        {
            return !record.IsDBNull(ordinal) && record.GetBoolean(ordinal);
        }

        public static DateTime GetDateTime(int ordinal, IDataRecord record)
        {
            return record.IsDBNull(ordinal) ? DateTime.MinValue : record.GetDateTime(ordinal);
        }

        public static Guid? GetNullableGuid(int ordinal, IDataRecord record)
        {
            return record.IsDBNull(ordinal) ? (Guid?)null : record.GetGuid(ordinal);
        }

        public static short? GetNullableInt16(int ordinal, IDataRecord record)
        {
            return record.IsDBNull(ordinal) ? (short?)null : record.GetInt16(ordinal);
        }

        public static int? GetNullableInt32(int ordinal, IDataRecord record)
        {
            return record.IsDBNull(ordinal) ? (int?)null : record.GetInt32(ordinal);
        }

        public static bool? TryGetBoolean(string name, IDataRecord record)
        {
            if (!record.TryGetOrdinal(name, out int ordinal) || record.IsDBNull(ordinal))
            {
                return null;
            }
            return record.GetBoolean(ordinal);
        }

        public static string TryGetString(string name, IDataRecord record)
        {
            return record.TryGetOrdinal(name, out int ordinal) ? GetString(ordinal, record) : null;
        }
    }
}
