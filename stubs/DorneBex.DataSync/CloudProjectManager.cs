// Stands in for DorneBex.DataSync.CloudProjectManager (the maker's data sync library): every call first asks for a licensed token (which the licence server stand-in refuses), then calls the backend.
using System.Net;
using DorneBex.DataSync.Abstractions;
using DorneBex.DataSync.Client.DotNetNative;
using DorneBex.DataSync.Exceptions;
using DorneBex.WebApi.Shared.Models.Dtos;
using Microsoft.Extensions.Logging;

namespace DorneBex.DataSync;

public class CloudProjectManager : ICloudProjectManager
{
    private static readonly HttpClient HttpClient = new();
    private readonly IAuthorizationTokenProvider _authorizationTokenProvider;
    private readonly ILogger<CloudProjectManager> _logger;

    public CloudProjectManager(IAuthorizationTokenProvider authorizationTokenProvider, ILogger<CloudProjectManager> logger)
    {
        _authorizationTokenProvider = authorizationTokenProvider ?? throw new ArgumentNullException(nameof(authorizationTokenProvider));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task CreateProject(CreateProjectRequest request)
    {
        try
        {
            await Call(c => c.SendAsync(HttpMethod.Post, "api/projects", request)).ConfigureAwait(false);
        }
        catch (HttpRequestException ex)
        {
            throw new CreateCloudProjectException(ex.StatusCode, $"The cloud project {request.Name} could not be created: {ex.Message}", ex);
        }
        catch (UnauthorizedAccessException ex)
        {
            throw new CreateCloudProjectException(HttpStatusCode.Unauthorized, $"The cloud project {request.Name} could not be created: {ex.Message}", ex);
        }
    }

    public async Task<CloudProject?> GetProject(string projectId)
    {
        try
        {
            return await Call(c => c.GetAsync<CloudProject>($"api/projects/{Uri.EscapeDataString(projectId)}")).ConfigureAwait(false);
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
    }

    public Task DeleteProject(string projectId) =>
        Call(c => c.SendAsync(HttpMethod.Delete, $"api/projects/{Uri.EscapeDataString(projectId)}", null));

    public async Task<IReadOnlyList<CloudProjectUser>> ListProjectUsers(string projectId) =>
        await Call(c => c.GetAsync<List<CloudProjectUser>>($"api/projects/{Uri.EscapeDataString(projectId)}/users")).ConfigureAwait(false) ?? [];

    public Task AddUserToProject(string projectId, string email, string role) =>
        Call(c => c.SendAsync(HttpMethod.Post, $"api/projects/{Uri.EscapeDataString(projectId)}/users", new { email, role }));

    public Task EditUserRole(EditProjectUserRoleRequest request) =>
        Call(c => c.SendAsync(HttpMethod.Put, $"api/projects/{Uri.EscapeDataString(request.ProjectId)}/users/{Uri.EscapeDataString(request.UserId)}", new { role = request.Role }));

    public Task UpdateUserRoleAsync(string projectId, string userId, Role role, long? maximumObservationNumber, IReadOnlyDictionary<Guid, long> sequenceNumbers) =>
        Call(c => c.SendAsync(HttpMethod.Put, $"api/projects/{Uri.EscapeDataString(projectId)}/users/{Uri.EscapeDataString(userId)}",
            new { role, maximumObservationNumber, sequenceNumbers }));

    public Task RevokeUserFromProject(string projectId, string userId) =>
        Call(c => c.SendAsync(HttpMethod.Delete, $"api/projects/{Uri.EscapeDataString(projectId)}/users/{Uri.EscapeDataString(userId)}", null));

    private async Task Call(Func<CloudProjectClient, Task> call) => await Call(async c =>
    {
        await call(c).ConfigureAwait(false);
        return true;
    }).ConfigureAwait(false);

    private async Task<T> Call<T>(Func<CloudProjectClient, Task<T>> call)
    {
        var token = await _authorizationTokenProvider.GetLicensedToken().ConfigureAwait(false);
        try
        {
            return await call(new CloudProjectClient(HttpClient, _authorizationTokenProvider.BackendUri, token)).ConfigureAwait(false);
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
        {
            _logger.LogWarning(ex, "The backend refused the licensed token");
            _authorizationTokenProvider.MarkLicenseTokenAsStale();
            throw;
        }
    }
}
