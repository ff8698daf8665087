// Stands in for DorneBex.DataSync.EditProjectUserRoleRequest (the maker's data sync library): a change of a user's role in a cloud project.
namespace DorneBex.DataSync;

public record EditProjectUserRoleRequest(string ProjectId, string UserId, Role Role);
