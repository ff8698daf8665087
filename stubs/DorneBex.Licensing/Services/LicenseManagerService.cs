// Stands in for the maker's licence server client (DorneBex.Licensing): a plain stand-in, the licence server always refuses.
using DorneBex.Licensing.Exceptions;
using DorneBex.Licensing.Model;
using DorneBex.Licensing.Services.Interfaces;
using DorneBex.WebApi.Shared.Models.Token;

namespace DorneBex.Licensing.Services;

public class LicenseManagerService : ILicenseManagerService
{
    public Task<LicenseToken> AcquireLicenseTokenAsync(AzureAdToken token, string product, string subscriptionId)
    {
        return Task.FromException<LicenseToken>(new LicenseRefusedException($"The licence server refused a licence of {product} for subscription {subscriptionId}"));
    }
}
