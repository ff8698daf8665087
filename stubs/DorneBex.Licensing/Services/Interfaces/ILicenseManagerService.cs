// Stands in for DorneBex.Licensing.Services.Interfaces.ILicenseManagerService (the maker's licensing library): the licence server's client.
using DorneBex.Licensing.Model;
using DorneBex.WebApi.Shared.Models.Token;

namespace DorneBex.Licensing.Services.Interfaces;

public interface ILicenseManagerService
{
    Task<LicenseToken> AcquireLicenseTokenAsync(AzureAdToken token, string product, string subscriptionId);
}
