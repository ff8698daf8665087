// Stands in for DorneBex.DataSync.Permissions (the maker's data sync library): what a project role allows.
namespace DorneBex.DataSync;

[Flags]
public enum Permissions
{
    None = 0,
    Read = 1,
    Write = 2,
    Admin = 4,
    All = Read | Write | Admin,
}
