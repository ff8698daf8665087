// Stands in for DorneBex.DataSync.ICloudProjectManager (the maker's data sync library): cloud projects and their users.
using DorneBex.DataSync.Abstractions;
using DorneBex.WebApi.Shared.Models.Dtos;

namespace DorneBex.DataSync;

public interface ICloudProjectManager
{
    Task CreateProject(CreateProjectRequest request);

    Task<CloudProject?> GetProject(string projectId);

    Task DeleteProject(string projectId);

    Task<IReadOnlyList<CloudProjectUser>> ListProjectUsers(string projectId);

    Task AddUserToProject(string projectId, string email, string role);

    Task EditUserRole(EditProjectUserRoleRequest request);

    Task UpdateUserRoleAsync(string projectId, string userId, Role role, long? maximumObservationNumber, IReadOnlyDictionary<Guid, long> sequenceNumbers);

    Task RevokeUserFromProject(string projectId, string userId);
}
