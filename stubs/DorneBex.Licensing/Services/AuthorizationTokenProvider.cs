// Stands in for DorneBex.Licensing.Services.AuthorizationTokenProvider (the maker's licensing library): asks the licence server for a token for the signed-in user's selected licence.
using DorneBex.Licensing.Exceptions;
using DorneBex.Licensing.Services.Interfaces;
using DorneBex.Licensing.Subscription.Interfaces;
using Microsoft.Extensions.Logging;

namespace DorneBex.Licensing.Services;

public class AuthorizationTokenProvider : IAuthorizationTokenProvider
{
    private readonly IAccountManager _accountManager;
    private readonly IAuthenticationService _authenticationService;
    private readonly ILicenseManagerService _licenseManagerService;
    private readonly ILogger _logger;
    private readonly string _product;

    public AuthorizationTokenProvider(IAccountManager accountManager, IAuthenticationService authenticationService, ILicenseManagerService licenseManagerService,
        ILoggerFactory loggerFactory, string product)
    {
        _accountManager = accountManager ?? throw new ArgumentNullException(nameof(accountManager));
        _authenticationService = authenticationService ?? throw new ArgumentNullException(nameof(authenticationService));
        _licenseManagerService = licenseManagerService ?? throw new ArgumentNullException(nameof(licenseManagerService));
        _logger = loggerFactory.CreateLogger<AuthorizationTokenProvider>();
        _product = product;
    }

    public async Task<string> GetLicensedToken(PollyRetryPolicyOptions options)
    {
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                return await RequestLicensedToken().ConfigureAwait(false);
            }
            catch (Exception ex) when (attempt < options.NumberOfRetries && ex is not NoActiveUserException)
            {
                _logger.LogWarning(ex, "Licensed token request failed, retrying");
                await Task.Delay(options.RetryIntervalInMilliseconds).ConfigureAwait(false);
            }
        }
    }

    private async Task<string> RequestLicensedToken()
    {
        var account = _accountManager.ActiveAccount ?? throw new NoActiveUserException("No user is signed in");
        var license = _accountManager.PrimaryLicenseManager.SelectedLicense ?? throw new LicenseRefusedException("No licence is selected");
        var (_, token) = await _authenticationService.GetTokenSilentAsync(account, false).ConfigureAwait(false);
        license.LicenseToken = await _licenseManagerService.AcquireLicenseTokenAsync(token, _product, license.SubscriptionId).ConfigureAwait(false);
        return license.LicenseToken.RawToken;
    }
}
