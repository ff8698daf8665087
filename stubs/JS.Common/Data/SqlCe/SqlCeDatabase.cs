// Stand-in for the maker's JS.Common.Data.SqlCe: a SQL Server Compact database file with helpers
// for commands, table-direct result sets, index seeks and updatable records.
using System;
using System.Data;
using System.Data.SqlServerCe;
using JS.Common.Data.Schema;

namespace JS.Common.Data.SqlCe
{
    public abstract class SqlCeDatabase : Database
    {
        private const string SchemaVersionTable = "SchemaVersion";
        private readonly SqlCeConnectionPool _connectionPool;

        protected SqlCeDatabase(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }
            FileName = fileName;
            _connectionPool = new SqlCeConnectionPool(() => (ConnectionParameters ?? new SqlCeConnectionParameters()).GetConnectionString(FileName));
        }

        public string FileName { get; }

        public SqlCeConnectionParameters ConnectionParameters { get; set; }

        protected override ConnectionPool ConnectionPool => _connectionPool;

        /// <summary>Reclaims the file's unused space.</summary>
        public void Compact()
        {
            string connectionString = (ConnectionParameters ?? new SqlCeConnectionParameters()).GetConnectionString(FileName);
            using (var engine = new SqlCeEngine(connectionString))
            {
                engine.Compact(null);
            }
        }

        protected SqlCeCommand GetCommand()
        {
            return _connectionPool.Connection.CreateCommand();
        }

        protected SqlCeCommand GetTextCommand()
        {
            SqlCeCommand command = GetCommand();
            command.CommandType = CommandType.Text;
            return command;
        }

        protected SqlCeCommand GetTableDirectCommand()
        {
            SqlCeCommand command = GetCommand();
            command.CommandType = CommandType.TableDirect;
            return command;
        }

        protected SqlCeDataReader GetReaderForSqlCommand(SqlCeCommand command)
        {
            return command.ExecuteReader();
        }

        protected SqlCeResultSet GetResultSetForTable(SqlCeCommand command, string tableName)
        {
            return GetResultSet(command, tableName, null, null);
        }

        protected SqlCeResultSet GetResultSetForIndex(SqlCeCommand command, string tableName, string indexName)
        {
            return GetResultSet(command, tableName, indexName, null);
        }

        protected SqlCeResultSet GetUpdatableScrollableResultSet(SqlCeCommand command, string tableName, string indexName)
        {
            return GetResultSet(command, tableName, indexName, null);
        }

        /// <summary>Rows whose index columns, from the first, equal <paramref name="keys"/>.</summary>
        protected SqlCeResultSet GetMatchingResultSet(SqlCeCommand command, string tableName, string indexName, params object[] keys)
        {
            return GetResultSet(command, tableName, indexName, keys);
        }

        /// <summary>Puts the cursor so that the next Read returns the first row matching the keys.</summary>
        protected bool SeekReaderToMatchingRow(SqlCeResultSet resultSet, params object[] keys)
        {
            return resultSet.Seek(DbSeekOptions.FirstEqual, keys);
        }

        protected SqlCeUpdatableRecord GetUpdatableRecord(SqlCeResultSet resultSet)
        {
            return resultSet.CreateRecord();
        }

        protected void InsertUpdatableRecord(SqlCeResultSet resultSet, SqlCeUpdatableRecord record)
        {
            resultSet.Insert(record, DbInsertOptions.PositionOnInsertedRow);
        }

        protected void UpdateResultSet(SqlCeResultSet resultSet)
        {
            resultSet.Update();
        }

        protected void DeleteRecord(SqlCeResultSet resultSet)
        {
            resultSet.Delete();
        }

        protected override bool HasTable(string tableName)
        {
            using (SqlCeCommand command = GetTextCommand())
            {
                command.CommandText = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @tableName";
                command.Parameters.Add("@tableName", tableName);
                return Convert.ToInt32(command.ExecuteScalar()) > 0;
            }
        }

        protected override void ExecuteStatement(string statement)
        {
            using (SqlCeCommand command = GetTextCommand())
            {
                command.CommandText = statement;
                command.ExecuteNonQuery();
            }
        }

        protected override SchemaVersion GetSchemaVersion()
        {
            if (!HasTable(SchemaVersionTable))
            {
                return new SchemaVersion(1, 0);
            }
            using (SqlCeCommand command = GetTextCommand())
            {
                command.CommandText = "SELECT [Major], [Minor] FROM [SchemaVersion]";
                using (SqlCeDataReader reader = command.ExecuteReader())
                {
                    return reader.Read() ? new SchemaVersion(reader.GetInt32(0), reader.GetInt32(1)) : new SchemaVersion(1, 0);
                }
            }
        }

        protected override void SetSchemaVersion(SchemaVersion version)
        {
            if (!HasTable(SchemaVersionTable))
            {
                ExecuteStatement("CREATE TABLE [SchemaVersion] ([Major] int NOT NULL, [Minor] int NOT NULL)");
            }
            ExecuteStatement("DELETE FROM [SchemaVersion]");
            using (SqlCeCommand command = GetTextCommand())
            {
                command.CommandText = "INSERT INTO [SchemaVersion] ([Major], [Minor]) VALUES (@major, @minor)";
                command.Parameters.Add("@major", version.Major);
                command.Parameters.Add("@minor", version.Minor);
                command.ExecuteNonQuery();
            }
        }

        private static SqlCeResultSet GetResultSet(SqlCeCommand command, string tableName, string indexName, object[] keys)
        {
            command.CommandType = CommandType.TableDirect;
            command.CommandText = tableName;
            command.IndexName = indexName;
            command.SetRange(DbRangeOptions.Match, keys, null);
            return command.ExecuteResultSet(ResultSetOptions.Updatable | ResultSetOptions.Scrollable);
        }
    }
}
