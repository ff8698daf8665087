// Stands in for the maker's sign-in service (DorneBex.Licensing): a plain stand-in, no sign-in service is reachable, so every token request is refused.
using DorneBex.Licensing.Model;
using DorneBex.Licensing.Services.Interfaces;

namespace DorneBex.Licensing.Services;

public class AuthenticationService : IAuthenticationService
{
    public Task<(UserAccount? Account, AzureAdToken Token)> GetTokenSilentAsync(UserAccount account, bool forceRefresh)
    {
        return Task.FromException<(UserAccount?, AzureAdToken)>(new UnauthorizedAccessException($"No sign-in service: {account.Email} cannot be authenticated"));
    }
}
