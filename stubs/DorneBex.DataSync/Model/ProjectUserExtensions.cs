// Stands in for the maker's data sync library's permission rules (DorneBex.DataSync.Model): what each project role may do.
namespace DorneBex.DataSync.Model;

public static class ProjectUserExtensions
{
    public static Permissions GetPermissions(this Role role) => role switch
    {
        Role.Owner or Role.Manager or Role.ProjectManager or Role.Admin => Permissions.All,
        Role.User => Permissions.Read | Permissions.Write,
        _ => Permissions.None,
    };

    public static bool HasPermission(this IProjectUser? user, Permissions permissions)
    {
        return user is not null && (user.Role.GetPermissions() & permissions) == permissions;
    }
}
