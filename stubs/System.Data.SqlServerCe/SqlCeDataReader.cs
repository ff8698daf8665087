// Stand-in for System.Data.SqlServerCe (SQL Server Compact): a forward reader over a SQLite query,
// giving values back in the SQL Server Compact column types.
using System;
using System.Collections;
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// GetSchemaTable is not overridden, so it throws NotSupportedException from DbDataReader,
    /// while the library's reader returns a table describing the columns.
    /// </summary>
    public class SqlCeDataReader : DbDataReader
    {
        private readonly SqliteCommand _command;
        private readonly SqliteDataReader _reader;
        private bool _closed;

        internal SqlCeDataReader() { }

        internal SqlCeDataReader(SqliteCommand command, SqliteDataReader reader)
        {
            _command = command;
            _reader = reader;
            Names = new string[reader.FieldCount];
            Types = new string[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
                Names[i] = reader.GetName(i);
                Types[i] = reader.GetDataTypeName(i);
            }
        }

        internal string[] Names { get; set; }

        internal string[] Types { get; set; }

        internal object[] Current { get; set; }

        public override int FieldCount => Names.Length;

        public override bool HasRows => _reader != null && _reader.HasRows;

        public override bool IsClosed => _closed;

        public override int RecordsAffected => -1;

        public override int Depth => 0;

        public override object this[int ordinal] => GetValue(ordinal);

        public override object this[string name] => GetValue(GetOrdinal(name));

        public override bool Read()
        {
            if (!_reader.Read())
            {
                Current = null;
                return false;
            }
            Current = new object[FieldCount];
            _reader.GetValues(Current);
            return true;
        }

        public override bool NextResult()
        {
            return false;
        }

        public override void Close()
        {
            if (!_closed)
            {
                _closed = true;
                _reader?.Dispose();
                _command?.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }

        public override string GetName(int ordinal) => Names[ordinal];

        public override int GetOrdinal(string name)
        {
            for (int i = 0; i < Names.Length; i++)
            {
                if (string.Equals(Names[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            throw new IndexOutOfRangeException(name);
        }

        public override string GetDataTypeName(int ordinal) => Types[ordinal];

        public override Type GetFieldType(int ordinal) => SqlCeValue.FieldType(Types[ordinal]);

        public override bool IsDBNull(int ordinal) => SqlCeValue.IsNull(Raw(ordinal));

        public override object GetValue(int ordinal) => SqlCeValue.ToTyped(Raw(ordinal), Types[ordinal]);

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
            {
                values[i] = GetValue(i);
            }
            return count;
        }

        public override bool GetBoolean(int ordinal) => SqlCeValue.ToBoolean(Raw(ordinal));

        public override byte GetByte(int ordinal) => Convert.ToByte(Raw(ordinal), CultureInfo.InvariantCulture);

        public override short GetInt16(int ordinal) => Convert.ToInt16(Raw(ordinal), CultureInfo.InvariantCulture);

        public override int GetInt32(int ordinal) => Convert.ToInt32(Raw(ordinal), CultureInfo.InvariantCulture);

        public override long GetInt64(int ordinal) => Convert.ToInt64(Raw(ordinal), CultureInfo.InvariantCulture);

        public override float GetFloat(int ordinal) => Convert.ToSingle(Raw(ordinal), CultureInfo.InvariantCulture);

        public override double GetDouble(int ordinal) => Convert.ToDouble(Raw(ordinal), CultureInfo.InvariantCulture);

        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(Raw(ordinal), CultureInfo.InvariantCulture);

        public override string GetString(int ordinal)
        {
            object value = Raw(ordinal);
            return value as string ?? Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public override char GetChar(int ordinal) => GetString(ordinal)[0];

        public override DateTime GetDateTime(int ordinal) => SqlCeValue.ToDateTime(Raw(ordinal));

        public override Guid GetGuid(int ordinal) => SqlCeValue.ToGuid(Raw(ordinal));

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            var bytes = (byte[])Raw(ordinal);
            if (buffer == null)
            {
                return bytes.Length;
            }
            int count = (int)Math.Min(length, bytes.Length - dataOffset);
            Array.Copy(bytes, dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            string text = GetString(ordinal);
            if (buffer == null)
            {
                return text.Length;
            }
            int count = (int)Math.Min(length, text.Length - dataOffset);
            text.CopyTo((int)dataOffset, buffer, bufferOffset, count);
            return count;
        }

        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        private object Raw(int ordinal)
        {
            if (Current == null)
            {
                throw new InvalidOperationException("No data exists for the row/column.");
            }
            return Current[ordinal];
        }
    }
}
