// Stand-in for System.Data.SqlServerCe (SQL Server Compact): commands and parameters. Text runs on
// SQLite after SqlCeDialect translation; TableDirect opens a SqlCeResultSet cursor over the table.
using System;
using System.Collections.Generic;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeParameter
    {
        public SqlCeParameter() { }

        public SqlCeParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; set; }

        public object Value { get; set; }
    }

    public sealed class SqlCeParameterCollection : List<SqlCeParameter>
    {
        public SqlCeParameter Add(string parameterName, object value)
        {
            var parameter = new SqlCeParameter(parameterName, value);
            Add(parameter);
            return parameter;
        }

        public SqlCeParameter AddWithValue(string parameterName, object value)
        {
            return Add(parameterName, value);
        }
    }

    public sealed class SqlCeCommand : IDisposable
    {
        private object[] _rangeStart;
        private object[] _rangeEnd;
        private DbRangeOptions _rangeOptions;

        public SqlCeCommand() { }

        public SqlCeCommand(string commandText)
        {
            CommandText = commandText;
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }

        public CommandType CommandType { get; set; } = CommandType.Text;

        public string IndexName { get; set; }

        public SqlCeConnection Connection { get; set; }

        public SqlCeTransaction Transaction { get; set; }

        public SqlCeParameterCollection Parameters { get; } = new SqlCeParameterCollection();

        internal DbRangeOptions RangeOptions => _rangeOptions;

        internal object[] RangeStart => _rangeStart;

        internal object[] RangeEnd => _rangeEnd;

        public void SetRange(DbRangeOptions dbRangeOptions, object[] startData, object[] endData)
        {
            _rangeOptions = dbRangeOptions;
            _rangeStart = startData;
            _rangeEnd = endData;
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = CreateInner(SqlCeDialect.Translate(CommandText)))
            {
                int result = command.ExecuteNonQuery();
                Connection.ClearSchemaCache();
                return result;
            }
        }

        public object ExecuteScalar()
        {
            using (SqliteCommand command = CreateInner(SqlCeDialect.Translate(CommandText)))
            {
                return command.ExecuteScalar();
            }
        }

        public SqlCeDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        /// <summary>
        /// The behavior argument is ignored, so CloseConnection, for example, leaves the connection
        /// open when the reader closes, whereas the library honors it.
        /// </summary>
        public SqlCeDataReader ExecuteReader(CommandBehavior behavior)
        {
            if (CommandType == CommandType.TableDirect)
            {
                return ExecuteResultSet(ResultSetOptions.None);
            }
            SqliteCommand command = CreateInner(SqlCeDialect.Translate(CommandText));
            return new SqlCeDataReader(command, command.ExecuteReader());
        }

        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            // Only TableDirect commands open a result set in this stub, while the library also
            // opens one over a SELECT query.
            if (CommandType != CommandType.TableDirect)
            {
                throw new NotSupportedException("Result sets are opened over a table (CommandType.TableDirect).");
            }
            return new SqlCeResultSet(this, options);
        }

        /// <summary>
        /// This does nothing here, while the library's command releases its resources.
        /// </summary>
        public void Dispose() { }

        internal SqliteCommand CreateInner(string sql)
        {
            SqliteCommand command = Connection.Inner.CreateCommand();
            command.CommandText = sql ?? CommandText;
            // Microsoft.Data.Sqlite wants the open transaction named on every command.
            command.Transaction = (Transaction ?? Connection.CurrentTransaction)?.Inner;
            foreach (SqlCeParameter parameter in Parameters)
            {
                command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value ?? DBNull.Value);
            }
            return command;
        }
    }
}
