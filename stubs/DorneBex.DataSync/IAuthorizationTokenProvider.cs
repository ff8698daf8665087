// Stands in for DorneBex.DataSync.IAuthorizationTokenProvider (the maker's data sync library): the backend address and the licensed token its calls carry.
namespace DorneBex.DataSync;

public interface IAuthorizationTokenProvider
{
    Uri BackendUri { get; }

    Task<string> GetLicensedToken(ResilienceOptions? options = null);

    void MarkLicenseTokenAsStale();
}
