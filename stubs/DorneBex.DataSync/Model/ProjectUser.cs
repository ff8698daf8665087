// Stands in for DorneBex.DataSync.Model.ProjectUser (the maker's data sync library): a project user as the sync service lists it.
namespace DorneBex.DataSync.Model;

public class ProjectUser : IProjectUser
{
    /// <summary>
    /// The user a project is opened as when no one is signed in.
    /// </summary>
    public static readonly ProjectUser LocalUser = new("local", Environment.UserName, string.Empty, Role.Owner);

    public ProjectUser(string userId, string name, string email, Role role)
    {
        Id = userId;
        Name = name;
        Email = email;
        Role = role;
    }

    public string Id { get; }

    public UintaDataType EntityType => UintaDataType.User;

    public string Email { get; }

    public string Name { get; }

    public Role Role { get; }

    public long? MaximumObservationNumber { get; init; }
}
