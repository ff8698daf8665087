// Stand-in for the maker's JS.Common.Data: column lookup that tells a missing column instead of throwing.
using System;
using System.Data;

namespace JS.Common.Data
{
    public static class DataRecordExtensions
    {
        public static bool TryGetOrdinal(this IDataRecord record, string name, out int ordinal)
        {
            for (int i = 0; i < record.FieldCount; i++)
            {
                if (string.Equals(record.GetName(i), name, StringComparison.OrdinalIgnoreCase))
                {
                    ordinal = i;
                    return true;
                }
            }
            ordinal = -1;
            return false;
        }
    }
}
