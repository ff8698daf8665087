// Stands in for DorneBex.DataSync.Abstractions.CloudProjectUser (the maker's data sync library): a project user as the cloud service lists it.
namespace DorneBex.DataSync.Abstractions;

public record CloudProjectUser(string UserId, string Name, string Email, Role Role);
