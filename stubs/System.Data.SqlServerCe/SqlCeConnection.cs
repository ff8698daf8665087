// Stand-in for System.Data.SqlServerCe (SQL Server Compact): connection, transaction, engine and
// exception, handed on to a SQLite connection (Microsoft.Data.Sqlite) on the same file.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using Microsoft.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeException : DbException
    {
        public SqlCeException(string message) : base(message) { }

        public SqlCeException(string message, Exception inner) : base(message, inner) { }
    }

    public sealed class SqlCeConnection : IDisposable
    {
        private static readonly object ProviderLock = new object();
        private static bool _providerSet;
        private SqliteConnection _connection;

        internal readonly Dictionary<string, string[]> IndexColumns = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, Tuple<string[], string[]>> TableColumns = new Dictionary<string, Tuple<string[], string[]>>(StringComparer.OrdinalIgnoreCase);

        public SqlCeConnection() { }

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }

        public string DataSource => GetDataSource(ConnectionString);

        public ConnectionState State => _connection?.State ?? ConnectionState.Closed;

        internal SqlCeTransaction CurrentTransaction { get; set; }

        internal SqliteConnection Inner
        {
            get
            {
                if (_connection == null || _connection.State != ConnectionState.Open)
                {
                    throw new InvalidOperationException("The connection is not open.");
                }
                return _connection;
            }
        }

        public void Open()
        {
            string file = DataSource;
            if (string.IsNullOrEmpty(file) || !File.Exists(file))
            {
                throw new SqlCeException(string.Format("The database file cannot be found. Check the path to the database. [ Data Source = {0} ]", file));
            }
            _connection = CreateSqlite(file, SqliteOpenMode.ReadWrite);
            _connection.Open();
        }

        public void Close()
        {
            CurrentTransaction = null;
            _connection?.Dispose();
            _connection = null;
            IndexColumns.Clear();
            TableColumns.Clear();
        }

        public void Dispose()
        {
            Close();
        }

        public SqlCeCommand CreateCommand()
        {
            return new SqlCeCommand { Connection = this };
        }

        public SqlCeTransaction BeginTransaction()
        {
            return BeginTransaction(IsolationLevel.ReadCommitted);
        }

        /// <summary>
        /// The isolation level is ignored, so every transaction takes SQLite's default, while the
        /// library applies the level asked for.
        /// </summary>
        public SqlCeTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            if (CurrentTransaction != null)
            {
                throw new InvalidOperationException("A transaction is already open on this connection.");
            }
            CurrentTransaction = new SqlCeTransaction(this, Inner.BeginTransaction());
            return CurrentTransaction;
        }

        internal void ClearSchemaCache()
        {
            IndexColumns.Clear();
            TableColumns.Clear();
        }

        internal static SqliteConnection CreateSqlite(string file, SqliteOpenMode mode)
        {
            lock (ProviderLock)
            {
                if (!_providerSet)
                {
                    SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
                    _providerSet = true;
                }
            }
            var builder = new SqliteConnectionStringBuilder { DataSource = file, Mode = mode, Pooling = false };
            return new SqliteConnection(builder.ToString());
        }

        internal static string GetDataSource(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return null;
            }
            foreach (string part in connectionString.Split(';'))
            {
                int equals = part.IndexOf('=');
                if (equals < 0)
                {
                    continue;
                }
                string key = part.Substring(0, equals).Replace(" ", string.Empty).Trim();
                if (key.Equals("DataSource", StringComparison.OrdinalIgnoreCase))
                {
                    return part.Substring(equals + 1).Trim().Trim('"', '\'');
                }
            }
            return null;
        }
    }

    public sealed class SqlCeTransaction : IDisposable
    {
        private readonly SqlCeConnection _connection;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        internal SqliteTransaction Inner { get; private set; }

        public SqlCeConnection Connection => _connection;

        public void Commit()
        {
            Inner.Commit();
            End();
        }

        public void Rollback()
        {
            Inner.Rollback();
            End();
        }

        public void Dispose()
        {
            if (Inner != null)
            {
                Inner.Dispose();
                End();
            }
        }

        private void End()
        {
            Inner = null;
            if (_connection.CurrentTransaction == this)
            {
                _connection.CurrentTransaction = null;
            }
        }
    }

    public sealed class SqlCeEngine : IDisposable
    {
        public SqlCeEngine() { }

        public SqlCeEngine(string connectionString)
        {
            LocalConnectionString = connectionString;
        }

        public string LocalConnectionString { get; set; }

        public void CreateDatabase()
        {
            string file = SqlCeConnection.GetDataSource(LocalConnectionString);
            if (File.Exists(file))
            {
                throw new SqlCeException(string.Format("The database file already exists. [ Data Source = {0} ]", file));
            }
            using (SqliteConnection connection = SqlCeConnection.CreateSqlite(file, SqliteOpenMode.ReadWriteCreate))
            {
                connection.Open();
            }
        }

        /// <summary>Rewrites the file to reclaim unused space (SQLite VACUUM).</summary>
        public void Compact(string destConnectionString)
        {
            // The destination string is ignored, so the file is vacuumed in place, while the
            // library writes the compacted database to the destination when one is given.
            string file = SqlCeConnection.GetDataSource(LocalConnectionString);
            using (SqliteConnection connection = SqlCeConnection.CreateSqlite(file, SqliteOpenMode.ReadWrite))
            {
                connection.Open();
                using (SqliteCommand command = connection.CreateCommand())
                {
                    command.CommandText = "VACUUM;";
                    command.ExecuteNonQuery();
                }
            }
        }

        public void Dispose() { }
    }
}
