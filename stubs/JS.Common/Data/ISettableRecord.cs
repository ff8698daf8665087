// Stand-in for the maker's JS.Common.Data: a record whose columns can be written by ordinal or name.
using System;

namespace JS.Common.Data
{
    public interface ISettableRecord
    {
        void SetValue(int ordinal, object value);

        void SetString(int ordinal, string value);

        void SetInt16(int ordinal, short value);

        void SetInt32(int ordinal, int value);

        void SetDouble(int ordinal, double value);

        void SetBoolean(int ordinal, bool value);

        void SetDateTime(int ordinal, DateTime value);

        void SetGuid(int ordinal, Guid value);

        bool TryGetOrdinal(string name, out int ordinal);

        bool TrySetString(string name, string value);

        bool TrySetBoolean(string name, bool value);
    }
}
