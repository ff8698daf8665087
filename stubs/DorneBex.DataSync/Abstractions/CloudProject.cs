// Stands in for DorneBex.DataSync.Abstractions.CloudProject (the maker's data sync library): a project as the cloud service lists it.
namespace DorneBex.DataSync.Abstractions;

public record CloudProject(string ProjectId, string Name, string SubscriptionId, Role Role, string? Color, int? Icon, string? Path, DateTimeOffset CreatedAt, string? MetaData);
