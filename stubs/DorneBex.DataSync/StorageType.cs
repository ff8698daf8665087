// Stands in for DorneBex.DataSync.StorageType (the maker's data sync library): the kind of a project database file.
namespace DorneBex.DataSync;

public enum StorageType
{
    Unknown,
    /// <summary>A sync database: its changes are kept in an operations queue (__operations).</summary>
    OperationsQueue,
    /// <summary>A plain SQLite database without an operations queue.</summary>
    Sqlite,
}
