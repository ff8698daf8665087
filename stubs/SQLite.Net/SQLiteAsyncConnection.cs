// Stand-in for SQLite.Net-PCL: the async connection over a supplied locked connection, running each
// call on the given task scheduler, handed on to sqlite-net-pcl's synchronous calls.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace SQLite.Net.Async
{
    public class SQLiteAsyncConnection
    {
        private readonly Func<SQLiteConnectionWithLock> _sqliteConnectionFunc;
        private readonly TaskScheduler _taskScheduler;
        private readonly TaskCreationOptions _taskCreationOptions;

        public SQLiteAsyncConnection(Func<SQLiteConnectionWithLock> sqliteConnectionFunc, TaskScheduler taskScheduler = null,
                                     TaskCreationOptions taskCreationOptions = TaskCreationOptions.None)
        {
            _sqliteConnectionFunc = sqliteConnectionFunc;
            _taskScheduler = taskScheduler;
            _taskCreationOptions = taskCreationOptions;
        }

        public Task<global::SQLite.CreateTablesResult> CreateTablesAsync(params Type[] types)
        {
            return Run(c => c.CreateTables(global::SQLite.CreateFlags.None, types));
        }

        public Task<int> ExecuteAsync(string query, params object[] args) => Run(c => c.Execute(query, args));

        public Task<T> ExecuteScalarAsync<T>(string sql, params object[] args) => Run(c => c.ExecuteScalar<T>(sql, args));

        public Task<List<T>> QueryAsync<T>(string sql, params object[] args) where T : class, new() => Run(c => c.Query<T>(sql, args));

        public Task<T> GetAsync<T>(object pk) where T : class, new() => Run(c => c.Get<T>(pk));

        public Task<int> InsertAsync(object item) => Run(c => c.Insert(item));

        public Task<int> UpdateAsync(object item) => Run(c => c.Update(item));

        public Task<int> DeleteAsync<T>(object primaryKey) => Run(c => c.Delete<T>(primaryKey));

        public Task RunInTransactionAsync(Action<SQLiteConnection> action)
        {
            return Run(c =>
            {
                c.RunInTransaction(() => action(c));
                return true;
            });
        }

        public AsyncTableQuery<T> Table<T>() where T : class, new()
        {
            return new AsyncTableQuery<T>(this, c => c.Table<T>());
        }

        internal Task<TResult> Run<TResult>(Func<SQLiteConnectionWithLock, TResult> work)
        {
            return Task.Factory.StartNew(() =>
            {
                SQLiteConnectionWithLock connection = _sqliteConnectionFunc();
                using (connection.Lock())
                {
                    return work(connection);
                }
            }, CancellationToken.None, _taskCreationOptions, _taskScheduler ?? TaskScheduler.Default);
        }
    }

    public class AsyncTableQuery<T> where T : class, new()
    {
        private readonly SQLiteAsyncConnection _connection;
        private readonly Func<SQLiteConnectionWithLock, global::SQLite.TableQuery<T>> _query;

        internal AsyncTableQuery(SQLiteAsyncConnection connection, Func<SQLiteConnectionWithLock, global::SQLite.TableQuery<T>> query)
        {
            _connection = connection;
            _query = query;
        }

        public AsyncTableQuery<T> Where(Expression<Func<T, bool>> predExpr)
        {
            return new AsyncTableQuery<T>(_connection, c => _query(c).Where(predExpr));
        }

        public AsyncTableQuery<T> OrderBy<TValue>(Expression<Func<T, TValue>> orderExpr)
        {
            return new AsyncTableQuery<T>(_connection, c => _query(c).OrderBy(orderExpr));
        }

        public Task<List<T>> ToListAsync() => _connection.Run(c => _query(c).ToList());

        public Task<T> FirstOrDefaultAsync() => _connection.Run(c => _query(c).FirstOrDefault());
    }
}
