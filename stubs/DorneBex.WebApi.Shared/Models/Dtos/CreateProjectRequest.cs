// Stands in for DorneBex.WebApi.Shared.Models.Dtos.CreateProjectRequest (the maker's web API shared models): the body of a cloud project creation.
namespace DorneBex.WebApi.Shared.Models.Dtos;

public record CreateProjectRequest(string Id, string? Name, string? Color, int Icon, string Path, string SubscriptionId)
{
    public string? MetaData { get; init; }
}
