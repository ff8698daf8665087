// Stands in for DorneBex.DataSync.StorageMode (the maker's data sync library): how a project database is opened.
namespace DorneBex.DataSync;

public enum StorageMode
{
    ReadWrite,
    ReadOnly,
}
