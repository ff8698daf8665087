// Stands in for DorneBex.Licensing.Services.Interfaces.IAuthorizationTokenProvider (the maker's licensing library): hands out the licensed token used to authorize backend calls.
namespace DorneBex.Licensing.Services.Interfaces;

public interface IAuthorizationTokenProvider
{
    Task<string> GetLicensedToken(PollyRetryPolicyOptions options);
}
