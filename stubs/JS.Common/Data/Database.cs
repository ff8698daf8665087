// Stand-in for the maker's JS.Common.Data: the base of a file database. Open verifies the tables,
// which runs the schema updates from the stored version onwards; work is grouped in transactions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using JS.Common.Data.Schema;

namespace JS.Common.Data
{
    public abstract class ConnectionPool
    {
        public abstract void Open();

        public abstract void Close();

        public abstract void BeginTransaction();

        public abstract void CommitTransaction();

        public abstract void RollbackTransaction();
    }

    public abstract class Database : IDisposable
    {
        private bool _disposed;

        protected abstract ConnectionPool ConnectionPool { get; }

        public virtual void Open()
        {
            ConnectionPool.Open();
            VerifyTables();
        }

        public virtual void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            if (disposing)
            {
                DisposeManagedFields();
            }
        }

        protected virtual void DisposeManagedFields()
        {
            ConnectionPool.Close();
        }

        public virtual T GetSetting<T>(string name, Func<string, T> converter)
        {
            return default(T);
        }

        public virtual void DeleteSetting(string name)
        {
        }

        protected virtual void VerifyTables()
        {
        }

        protected virtual SchemaUpdateList GetAvailableUpdates()
        {
            return new SchemaUpdateList();
        }

        /// <summary>The version stored in the file; a file that stores none is 1.0.</summary>
        protected abstract SchemaVersion GetSchemaVersion();

        protected abstract void SetSchemaVersion(SchemaVersion version);

        protected abstract bool HasTable(string tableName);

        protected abstract void ExecuteStatement(string statement);

        protected bool CanUpdate()
        {
            SchemaVersion current = GetSchemaVersion();
            return GetAvailableUpdates().SchemaUpdates.Any(u => u.PreUpdateVersion == current);
        }

        protected void Update()
        {
            List<SchemaUpdate> updates = GetAvailableUpdates().SchemaUpdates;
            SchemaVersion current = GetSchemaVersion();
            SchemaUpdate update;
            while ((update = updates.FirstOrDefault(u => u.PreUpdateVersion == current)) != null)
            {
                SchemaUpdate step = update;
                ExecuteInTransaction(() => UpdateSchema(step));
                current = update.PostUpdateVersion;
            }
        }

        protected virtual void UpdateSchema(SchemaUpdate update)
        {
            LoadSchema(Regex.Split(update.Script ?? string.Empty, "GO"));
            SetSchemaVersion(update.PostUpdateVersion);
        }

        protected void LoadSchema(IEnumerable<string> statements)
        {
            ExecuteInTransaction(() =>
            {
                foreach (string statement in statements.Where(s => !string.IsNullOrWhiteSpace(s)))
                {
                    ExecuteStatement(statement);
                }
            });
        }

        protected void ExecuteInTransaction(Action action)
        {
            ConnectionPool.BeginTransaction();
            try
            {
                action();
            }
            catch
            {
                ConnectionPool.RollbackTransaction();
                throw;
            }
            ConnectionPool.CommitTransaction();
        }
    }
}
