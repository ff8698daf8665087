// Stands in for DorneBex.Licensing.Services.Interfaces.IAuthenticationService (the maker's licensing library): the sign-in service.
using DorneBex.Licensing.Model;

namespace DorneBex.Licensing.Services.Interfaces;

public interface IAuthenticationService
{
    Task<(UserAccount? Account, AzureAdToken Token)> GetTokenSilentAsync(UserAccount account, bool forceRefresh);
}
