// Stand-in for System.Data.SqlServerCe (SQL Server Compact): a new row made by a result set, filled
// and then inserted through SqlCeResultSet.Insert.
using System;
using System.Data;

namespace System.Data.SqlServerCe
{
    public class SqlCeUpdatableRecord : IDataRecord
    {
        private readonly SqlCeDataReader _view;

        internal SqlCeUpdatableRecord(string[] names, string[] types)
        {
            Values = new object[names.Length];
            for (int i = 0; i < Values.Length; i++)
            {
                Values[i] = DBNull.Value;
            }
            IsSet = new bool[names.Length];
            _view = new SqlCeDataReader { Names = names, Types = types, Current = Values };
        }

        internal object[] Values { get; }

        internal bool[] IsSet { get; }

        public bool Updatable => true;

        public int FieldCount => _view.FieldCount;

        public object this[int i] => _view[i];

        public object this[string name] => _view[name];

        public void SetValue(int ordinal, object value)
        {
            Values[ordinal] = value ?? DBNull.Value;
            IsSet[ordinal] = true;
        }

        public int SetValues(params object[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                SetValue(i, values[i]);
            }
            return values.Length;
        }

        public void SetDefault(int ordinal)
        {
            Values[ordinal] = DBNull.Value;
            IsSet[ordinal] = false;
        }

        public void SetDBNull(int ordinal) => SetValue(ordinal, DBNull.Value);
        public void SetString(int ordinal, string value) => SetValue(ordinal, value);
        public void SetBoolean(int ordinal, bool value) => SetValue(ordinal, value);
        public void SetByte(int ordinal, byte value) => SetValue(ordinal, value);
        public void SetInt16(int ordinal, short value) => SetValue(ordinal, value);
        public void SetInt32(int ordinal, int value) => SetValue(ordinal, value);
        public void SetInt64(int ordinal, long value) => SetValue(ordinal, value);
        public void SetFloat(int ordinal, float value) => SetValue(ordinal, value);
        public void SetDouble(int ordinal, double value) => SetValue(ordinal, value);
        public void SetDecimal(int ordinal, decimal value) => SetValue(ordinal, value);
        public void SetDateTime(int ordinal, DateTime value) => SetValue(ordinal, value);
        public void SetGuid(int ordinal, Guid value) => SetValue(ordinal, value);

        public string GetName(int i) => _view.GetName(i);
        public string GetDataTypeName(int i) => _view.GetDataTypeName(i);
        public Type GetFieldType(int i) => _view.GetFieldType(i);
        public object GetValue(int i) => _view.GetValue(i);
        public int GetValues(object[] values) => _view.GetValues(values);
        public int GetOrdinal(string name) => _view.GetOrdinal(name);
        public bool GetBoolean(int i) => _view.GetBoolean(i);
        public byte GetByte(int i) => _view.GetByte(i);
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) => _view.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
        public char GetChar(int i) => _view.GetChar(i);
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) => _view.GetChars(i, fieldoffset, buffer, bufferoffset, length);
        public Guid GetGuid(int i) => _view.GetGuid(i);
        public short GetInt16(int i) => _view.GetInt16(i);
        public int GetInt32(int i) => _view.GetInt32(i);
        public long GetInt64(int i) => _view.GetInt64(i);
        public float GetFloat(int i) => _view.GetFloat(i);
        public double GetDouble(int i) => _view.GetDouble(i);
        public string GetString(int i) => _view.GetString(i);
        public decimal GetDecimal(int i) => _view.GetDecimal(i);
        public DateTime GetDateTime(int i) => _view.GetDateTime(i);
        public IDataReader GetData(int i) => throw new NotSupportedException();
        public bool IsDBNull(int i) => _view.IsDBNull(i);
    }
}
