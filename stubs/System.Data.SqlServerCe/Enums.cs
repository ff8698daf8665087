// Stand-in for System.Data.SqlServerCe (SQL Server Compact): the cursor option enumerations.
using System;

namespace System.Data.SqlServerCe
{
    [Flags]
    public enum ResultSetOptions
    {
        None = 0,
        Updatable = 1,
        Scrollable = 2,
        Sensitive = 4,
        Insensitive = 8
    }

    public enum DbSeekOptions
    {
        FirstEqual = 0,
        LastEqual = 1,
        AfterEqual = 2,
        After = 3,
        BeforeEqual = 4,
        Before = 5
    }

    public enum DbInsertOptions
    {
        KeepCurrentPosition = 0,
        PositionOnInsertedRow = 1
    }

    [Flags]
    public enum DbRangeOptions
    {
        Default = 0,
        InclusiveStart = 0,
        InclusiveEnd = 0,
        ExclusiveStart = 1,
        ExclusiveEnd = 2,
        Match = 4,
        Prefix = 8,
        ExcludeNulls = 16
    }
}
