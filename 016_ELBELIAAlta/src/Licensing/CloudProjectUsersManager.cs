using ELBELIA.Alta;
using DorneBex.Core;
using DorneBex.Licensing.Exceptions;
using DorneBex.Licensing.Model;
using DorneBex.Licensing.Services;
using DorneBex.Licensing.Services.Interfaces;
using DorneBex.Licensing.Subscription.Interfaces;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;

namespace ELBELIA.Alta.Licensing;

/// <summary>
/// Registered as a singleton, so the one HttpClient created in the constructor is reused for every
/// request for the life of the container.
/// </summary>
[Injectable(InjectAs.Singleton)]
[Injectable<ICloudProjectUsersManager>(InjectAs.ForwardSingleton)]
public class CloudProjectUsersManager : ICloudProjectUsersManager
{
    // Injected services
    private readonly IAccountManager _accountManager;
    private readonly IAuthenticationService _authenticationService;

    private readonly HttpClient _httpClient;
    private readonly ISettings _settings;

    public CloudProjectUsersManager(IAccountManager accountManager, IAuthenticationService authenticationService, ISettings settings)
    {
        _accountManager = accountManager;
        _authenticationService = authenticationService;
        _settings = settings;

        // The client has no base address or default headers; each request builds its full URL and
        // attaches its own bearer token.
        _httpClient = new HttpClient();
    }

    #region API --------------------------------------------------------

    /// <summary>
    /// Get all users of a given subscription (except the active user)
    /// </summary>
    public async Task<List<CloudUser>> GetSubscriptionUsers(String subscriptionId)
    {
        // Ensure we have the latest version of the current account (user + token)
        UserAccount? currentUser = await _accountManager.RefreshActiveUserAccount();
        // A null account means no one is signed in, so there is no token to call the licensing API
        // with.
        if (currentUser == null)
        {
            throw new NoActiveUserException("Failed to get current user when getting subscription users");
        }

        // We need an authenticated user for the license API client (authN ensures user's access token is also current)
        // Silent authentication is just as good as interactive for the purposes we have here
        (UserAccount? _, AzureAdToken token) = await _authenticationService.GetTokenSilentAsync(currentUser, true);

        string apiUrl = _settings.LicensingSettings.LicensingApiUrl;
        // The endpoint path is appended to the configured base URL as-is, so the base must carry
        // any trailing slash the path expects.
        string url = $"{apiUrl}{LicensingAPIEndpoints.GetSubscriptionUsers(subscriptionId)}";

        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url);
        // The token comes from the silent call just above, so it reflects the freshly refreshed
        // account rather than a cached one.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);

        using HttpResponseMessage response = await _httpClient.SendAsync(request);
        // Any non-success status throws here, before the body is read, so callers never get a
        // partial or error list.
        response.EnsureSuccessStatusCode();

        string json = await response.Content.ReadAsStringAsync();
        // A body of "null" deserializes to null, which falls through to an empty list below.
        List<CloudUser>? cloudUsers = JsonConvert.DeserializeObject<List<CloudUser>>(json);

        // Note: Exclude the current active user
        return cloudUsers?.Where(x => x.Email != currentUser.Email).ToList() ?? [];
    }

    #endregion API-----------------------------------------------------
}
