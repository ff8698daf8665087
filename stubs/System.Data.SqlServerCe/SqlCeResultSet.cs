// Stand-in for System.Data.SqlServerCe (SQL Server Compact): the table-direct cursor. It reads a
// table in the order of a named index (optionally narrowed by SetRange), seeks on the index keys and
// inserts, updates and deletes the row it stands on, all by SQLite rowid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeResultSet : SqlCeDataReader
    {
        private readonly SqlCeCommand _command;
        private readonly string _table;
        private readonly string[] _indexColumns;
        private readonly List<long> _rowIds = new List<long>();
        private readonly List<object[]> _rows = new List<object[]>();
        private readonly HashSet<int> _changed = new HashSet<int>();
        private int _position = -1;
        private bool _loaded;
        private bool _onSoughtRow;

        internal SqlCeResultSet(SqlCeCommand command, ResultSetOptions options)
        {
            _command = command;
            _table = command.CommandText;
            Options = options;
            Tuple<string[], string[]> columns = GetTableColumns(command.Connection, _table);
            Names = columns.Item1;
            Types = columns.Item2;
            _indexColumns = string.IsNullOrEmpty(command.IndexName) ? new string[0] : GetIndexColumns(command.Connection, command.IndexName);
        }

        public ResultSetOptions Options { get; }

        public bool Updatable => (Options & ResultSetOptions.Updatable) != 0;

        public bool Scrollable => (Options & ResultSetOptions.Scrollable) != 0;

        public override bool HasRows
        {
            get
            {
                EnsureLoaded();
                return _rows.Count > 0;
            }
        }

        public override bool Read()
        {
            EnsureLoaded();
            _changed.Clear();
            if (_onSoughtRow)
            {
                // After a successful Seek the next Read stays on the sought row.
                _onSoughtRow = false;
                return true;
            }
            if (_position < _rows.Count)
            {
                _position++;
            }
            Current = _position < _rows.Count ? _rows[_position] : null;
            return Current != null;
        }

        public bool ReadFirst()
        {
            EnsureLoaded();
            _position = -1;
            _onSoughtRow = false;
            return Read();
        }

        public bool Seek(DbSeekOptions dbSeekOptions, params object[] index)
        {
            if (_indexColumns.Length == 0)
            {
                throw new InvalidOperationException("Seek needs the command's IndexName.");
            }
            string op;
            switch (dbSeekOptions)
            {
                case DbSeekOptions.AfterEqual: op = ">="; break;
                case DbSeekOptions.After: op = ">"; break;
                case DbSeekOptions.BeforeEqual: op = "<="; break;
                case DbSeekOptions.Before: op = "<"; break;
                default: op = "="; break;
            }
            var where = new List<string>();
            var args = new List<object>();
            AddRange(where, args);
            AddComparison(where, args, op, index);
            Load(where, args);
            bool last = dbSeekOptions == DbSeekOptions.LastEqual || dbSeekOptions == DbSeekOptions.BeforeEqual || dbSeekOptions == DbSeekOptions.Before;
            _position = _rows.Count == 0 ? -1 : (last ? _rows.Count - 1 : 0);
            Current = _position >= 0 ? _rows[_position] : null;
            _onSoughtRow = Current != null;
            _changed.Clear();
            return _onSoughtRow;
        }

        public SqlCeUpdatableRecord CreateRecord()
        {
            return new SqlCeUpdatableRecord(Names, Types);
        }

        public void Insert(SqlCeUpdatableRecord record)
        {
            Insert(record, DbInsertOptions.KeepCurrentPosition);
        }

        public void Insert(SqlCeUpdatableRecord record, DbInsertOptions options)
        {
            ThrowIfReadOnly();
            // An insert into a cursor that has read nothing yet does not read the table: the
            // cursor then holds the rows it inserted.
            _loaded = true;
            var columns = new List<string>();
            var values = new List<object>();
            for (int i = 0; i < record.FieldCount; i++)
            {
                if (record.IsSet[i])
                {
                    columns.Add(Quote(Names[i]));
                    values.Add(record.Values[i]);
                }
            }
            string sql = columns.Count == 0
                ? string.Format("INSERT INTO {0} DEFAULT VALUES;", Quote(_table))
                : string.Format("INSERT INTO {0} ({1}) VALUES ({2});", Quote(_table), string.Join(", ", columns),
                                string.Join(", ", values.Select((v, i) => "@p" + i)));
            long rowId;
            using (SqliteCommand command = CreateCommand(sql + " SELECT last_insert_rowid();", values))
            {
                rowId = (long)command.ExecuteScalar();
            }
            int at = Math.Min(_position + 1, _rows.Count);
            at = Math.Max(at, 0);
            _rowIds.Insert(at, rowId);
            _rows.Insert(at, LoadRow(rowId));
            if (options == DbInsertOptions.PositionOnInsertedRow)
            {
                _position = at;
                Current = _rows[at];
                _onSoughtRow = false;
                _changed.Clear();
            }
            else if (at <= _position)
            {
                _position++;
            }
        }

        public void Update()
        {
            ThrowIfReadOnly();
            if (_changed.Count == 0)
            {
                return;
            }
            ThrowIfNoRow();
            var values = new List<object>();
            var set = new List<string>();
            foreach (int ordinal in _changed.OrderBy(o => o))
            {
                set.Add(string.Format("{0} = @p{1}", Quote(Names[ordinal]), values.Count));
                values.Add(Current[ordinal]);
            }
            values.Add(_rowIds[_position]);
            string sql = string.Format("UPDATE {0} SET {1} WHERE _rowid_ = @p{2};", Quote(_table), string.Join(", ", set), values.Count - 1);
            using (SqliteCommand command = CreateCommand(sql, values))
            {
                command.ExecuteNonQuery();
            }
            _rows[_position] = LoadRow(_rowIds[_position]);
            Current = _rows[_position];
            _changed.Clear();
        }

        public void Delete()
        {
            ThrowIfReadOnly();
            ThrowIfNoRow();
            using (SqliteCommand command = CreateCommand(string.Format("DELETE FROM {0} WHERE _rowid_ = @p0;", Quote(_table)), new object[] { _rowIds[_position] }))
            {
                command.ExecuteNonQuery();
            }
            _rowIds.RemoveAt(_position);
            _rows.RemoveAt(_position);
            _position--;
            Current = null;
            _onSoughtRow = false;
            _changed.Clear();
        }

        public void SetValue(int ordinal, object value)
        {
            ThrowIfReadOnly();
            ThrowIfNoRow();
            Current[ordinal] = value ?? DBNull.Value;
            _changed.Add(ordinal);
        }

        /// <summary>
        /// SetDefault stores DBNull here, while SQL Server Compact sets the column to its declared
        /// default value. Through SetValue and Update, a column that has a non-null default
        /// therefore gets NULL written on the next Update.
        /// </summary>
        public void SetDefault(int ordinal) => SetValue(ordinal, DBNull.Value);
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

        public override void Close()
        {
            _rows.Clear();
            _rowIds.Clear();
            Current = null;
            base.Close();
        }

        private void EnsureLoaded()
        {
            if (_loaded)
            {
                return;
            }
            var where = new List<string>();
            var args = new List<object>();
            AddRange(where, args);
            Load(where, args);
            _position = -1;
            Current = null;
        }

        private void AddRange(List<string> where, List<object> args)
        {
            if (_indexColumns.Length == 0 || _command.RangeStart == null)
            {
                return;
            }
            DbRangeOptions options = _command.RangeOptions;
            if ((options & (DbRangeOptions.Match | DbRangeOptions.Prefix)) != 0 || _command.RangeEnd == null)
            {
                AddComparison(where, args, "=", _command.RangeStart);
                return;
            }
            AddComparison(where, args, (options & DbRangeOptions.ExclusiveStart) != 0 ? ">" : ">=", _command.RangeStart);
            AddComparison(where, args, (options & DbRangeOptions.ExclusiveEnd) != 0 ? "<" : "<=", _command.RangeEnd);
        }

        private void AddComparison(List<string> where, List<object> args, string op, object[] keys)
        {
            int count = Math.Min(keys.Length, _indexColumns.Length);
            if (count == 0)
            {
                return;
            }
            if (op == "=")
            {
                for (int i = 0; i < count; i++)
                {
                    where.Add(string.Format("{0} IS @p{1}", Quote(_indexColumns[i]), args.Count));
                    args.Add(keys[i]);
                }
                return;
            }
            var left = new StringBuilder();
            var right = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                left.Append(i == 0 ? string.Empty : ", ").Append(Quote(_indexColumns[i]));
                right.Append(i == 0 ? string.Empty : ", ").Append("@p").Append(args.Count);
                args.Add(keys[i]);
            }
            where.Add(string.Format("({0}) {1} ({2})", left, op, right));
        }

        private void Load(List<string> where, List<object> args)
        {
            string order = _indexColumns.Length == 0 ? "_rowid_" : string.Join(", ", _indexColumns.Select(Quote)) + ", _rowid_";
            string sql = string.Format("SELECT _rowid_, * FROM {0}{1} ORDER BY {2};", Quote(_table),
                                       where.Count == 0 ? string.Empty : " WHERE " + string.Join(" AND ", where), order);
            _rows.Clear();
            _rowIds.Clear();
            using (SqliteCommand command = CreateCommand(sql, args))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    _rowIds.Add(reader.GetInt64(0));
                    _rows.Add(ReadRow(reader));
                }
            }
            _loaded = true;
        }

        private object[] LoadRow(long rowId)
        {
            string sql = string.Format("SELECT _rowid_, * FROM {0} WHERE _rowid_ = @p0;", Quote(_table));
            using (SqliteCommand command = CreateCommand(sql, new object[] { rowId }))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                reader.Read();
                return ReadRow(reader);
            }
        }

        private object[] ReadRow(SqliteDataReader reader)
        {
            var row = new object[Names.Length];
            for (int i = 0; i < row.Length; i++)
            {
                row[i] = reader.GetValue(i + 1);
            }
            return row;
        }

        private SqliteCommand CreateCommand(string sql, IEnumerable<object> values)
        {
            var command = new SqlCeCommand(sql, _command.Connection) { Transaction = _command.Transaction };
            int i = 0;
            foreach (object value in values)
            {
                command.Parameters.Add("@p" + i++, value);
            }
            return command.CreateInner(sql);
        }

        private void ThrowIfNoRow()
        {
            if (Current == null)
            {
                throw new InvalidOperationException("The result set is not positioned on a row.");
            }
        }

        private void ThrowIfReadOnly()
        {
            if (!Updatable)
            {
                throw new InvalidOperationException("The result set is not updatable.");
            }
        }

        private static Tuple<string[], string[]> GetTableColumns(SqlCeConnection connection, string table)
        {
            if (!connection.TableColumns.TryGetValue(table, out Tuple<string[], string[]> columns))
            {
                var names = new List<string>();
                var types = new List<string>();
                using (SqliteCommand command = new SqlCeCommand(string.Format("PRAGMA table_info({0});", Quote(table)), connection).CreateInner(null))
                {
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            names.Add(reader.GetString(1));
                            types.Add(reader.GetString(2));
                        }
                    }
                }
                if (names.Count == 0)
                {
                    throw new SqlCeException(string.Format("The specified table does not exist. [ {0} ]", table));
                }
                columns = Tuple.Create(names.ToArray(), types.ToArray());
                connection.TableColumns[table] = columns;
            }
            return columns;
        }

        private static string[] GetIndexColumns(SqlCeConnection connection, string index)
        {
            if (!connection.IndexColumns.TryGetValue(index, out string[] columns))
            {
                var names = new List<string>();
                using (SqliteCommand command = new SqlCeCommand(string.Format("PRAGMA index_info({0});", Quote(index)), connection).CreateInner(null))
                {
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            names.Add(reader.GetString(2));
                        }
                    }
                }
                if (names.Count == 0)
                {
                    throw new SqlCeException(string.Format("The specified index does not exist. [ {0} ]", index));
                }
                columns = names.ToArray();
                connection.IndexColumns[index] = columns;
            }
            return columns;
        }

        private static string Quote(string name)
        {
            return "[" + name.Trim('[', ']') + "]";
        }
    }
}
