// Stand-in for the maker's JS.Common.Data.SqlCe: the database's connection and its transaction;
// nested BeginTransaction calls join the open transaction.
using System;
using System.Data.SqlServerCe;

namespace JS.Common.Data.SqlCe
{
    public class SqlCeConnectionPool : ConnectionPool
    {
        private readonly Func<string> _connectionString;
        private readonly object _gate = new object();
        private SqlCeTransaction _transaction;
        private int _depth;

        public SqlCeConnectionPool(Func<string> connectionString)
        {
            _connectionString = connectionString;
        }

        public SqlCeConnection Connection { get; private set; }

        public override void Open()
        {
            lock (_gate)
            {
                if (Connection == null)
                {
                    var connection = new SqlCeConnection(_connectionString());
                    connection.Open();
                    Connection = connection;
                }
            }
        }

        public override void Close()
        {
            lock (_gate)
            {
                _transaction?.Dispose();
                _transaction = null;
                _depth = 0;
                Connection?.Dispose();
                Connection = null;
            }
        }

        public override void BeginTransaction()
        {
            lock (_gate)
            {
                if (_depth == 0)
                {
                    _transaction = Connection.BeginTransaction();
                }
                _depth++;
            }
        }

        public override void CommitTransaction()
        {
            lock (_gate)
            {
                if (_depth == 0)
                {
                    return;
                }
                if (--_depth == 0)
                {
                    _transaction.Commit();
                    _transaction = null;
                }
            }
        }

        public override void RollbackTransaction()
        {
            lock (_gate)
            {
                _transaction?.Rollback();
                _transaction = null;
                _depth = 0;
            }
        }
    }
}
