/*
 * Holds one static generic helper that takes an async SQLite.Net connection and an object.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using SQLite.Net.Async;

namespace ELBELIA.Alta.Storage.Map.SQLite
{
    public static class SQLiteNetExtensions
    {
        public static void InsertOrUpdateAsync<T>(SQLiteAsyncConnection connection, T obj)
        {
        }
    }
}
