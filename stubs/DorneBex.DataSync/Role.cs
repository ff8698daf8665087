// Stands in for DorneBex.DataSync.Role (the maker's data sync library): a user's role in a cloud project.
namespace DorneBex.DataSync;

public enum Role
{
    None,
    User,
    Admin,
    Manager,
    ProjectManager,
    Owner,
}
