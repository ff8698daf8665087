// Stand-in for the maker's JS.Common.Data: ISettableRecord over any record that can look up
// column ordinals and store a value by ordinal.
using System;
using System.Data;

namespace JS.Common.Data
{
    public class SettableRecord : ISettableRecord
    {
        private readonly IDataRecord _record;
        private readonly Action<int, object> _setValue;

        public SettableRecord(IDataRecord record, Action<int, object> setValue)
        {
            _record = record ?? throw new ArgumentNullException(nameof(record));
            _setValue = setValue ?? throw new ArgumentNullException(nameof(setValue));
        }

        public void SetValue(int ordinal, object value) => _setValue(ordinal, value ?? DBNull.Value);

        public void SetString(int ordinal, string value) => SetValue(ordinal, value);

        public void SetInt16(int ordinal, short value) => SetValue(ordinal, value);

        public void SetInt32(int ordinal, int value) => SetValue(ordinal, value);

        public void SetDouble(int ordinal, double value) => SetValue(ordinal, value);

        public void SetBoolean(int ordinal, bool value) => SetValue(ordinal, value);

        public void SetDateTime(int ordinal, DateTime value) => SetValue(ordinal, value);

        public void SetGuid(int ordinal, Guid value) => SetValue(ordinal, value);

        public bool TryGetOrdinal(string name, out int ordinal) => _record.TryGetOrdinal(name, out ordinal);

        public bool TrySetString(string name, string value)
        {
            if (!TryGetOrdinal(name, out int ordinal))
            {
                return false;
            }
            SetString(ordinal, value);
            return true;
        }

        public bool TrySetBoolean(string name, bool value)
        {
            if (!TryGetOrdinal(name, out int ordinal))
            {
                return false;
            }
            SetBoolean(ordinal, value);
            return true;
        }
    }
}
