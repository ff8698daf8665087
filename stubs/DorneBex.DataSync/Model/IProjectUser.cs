// Stands in for DorneBex.DataSync.Model.IProjectUser (the maker's data sync library): a user of a project and their role.
namespace DorneBex.DataSync.Model;

public interface IProjectUser : IUintaData
{
    string Email { get; }

    string Name { get; }

    Role Role { get; }

    string UserId => Id;

    /// <summary>
    /// The highest observation number the user has used in the project, when known.
    /// </summary>
    long? MaximumObservationNumber => null;
}
