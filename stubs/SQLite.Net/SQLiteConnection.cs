// Stand-in for SQLite.Net-PCL: the platform argument, connection string and locked connection,
// handed on to sqlite-net-pcl. Dates stored as text keep SQLite.Net-PCL's "yyyy-MM-dd HH:mm:ss".
using System;
using System.Threading;

namespace SQLite.Net.Interop
{
    public interface ISQLitePlatform
    {
    }
}

namespace SQLite.Net.Platform.Win32
{
    /// <summary>
    /// Empty here, while in SQLite.Net-PCL this platform class supplies the native SQLite calls.
    /// </summary>
    public class SQLitePlatformWin32 : Interop.ISQLitePlatform
    {
    }
}

namespace SQLite.Net
{
    public class SQLiteConnectionString
    {
        public SQLiteConnectionString(string databasePath, bool storeDateTimeAsTicks)
        {
            DatabasePath = databasePath;
            StoreDateTimeAsTicks = storeDateTimeAsTicks;
        }

        public string DatabasePath { get; }

        public bool StoreDateTimeAsTicks { get; }
    }

    public class SQLiteConnection : global::SQLite.SQLiteConnection
    {
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// The platform argument is ignored, and the base sqlite-net-pcl connection makes the
        /// native calls itself.
        /// </summary>
        public SQLiteConnection(Interop.ISQLitePlatform sqlitePlatform, string databasePath, bool storeDateTimeAsTicks = true)
            : base(new global::SQLite.SQLiteConnectionString(databasePath, global::SQLite.SQLiteOpenFlags.ReadWrite | global::SQLite.SQLiteOpenFlags.Create | global::SQLite.SQLiteOpenFlags.FullMutex,
                                                             storeDateTimeAsTicks, dateTimeStringFormat: DateTimeFormat))
        {
        }
    }

    public class SQLiteConnectionWithLock : SQLiteConnection
    {
        private readonly object _lockPoint = new object();

        public SQLiteConnectionWithLock(Interop.ISQLitePlatform sqlitePlatform, SQLiteConnectionString connectionString)
            : base(sqlitePlatform, connectionString.DatabasePath, connectionString.StoreDateTimeAsTicks)
        {
        }

        public IDisposable Lock()
        {
            return new LockWrapper(_lockPoint);
        }

        private sealed class LockWrapper : IDisposable
        {
            private readonly object _lockPoint;

            public LockWrapper(object lockPoint)
            {
                _lockPoint = lockPoint;
                Monitor.Enter(_lockPoint);
            }

            public void Dispose()
            {
                Monitor.Exit(_lockPoint);
            }
        }
    }
}
