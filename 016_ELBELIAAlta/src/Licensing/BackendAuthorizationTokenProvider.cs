/*
 * Exposes the licensing-based token provider as one singleton under its own type and both provider
 * interfaces, adding a backend address and an adapter for data-sync retry options. The constructor
 * reads the backend address from settings once. Token requests go to the base class with the
 * options translated into a retry policy. Marking the token stale goes through the account
 * manager's primary license manager.
 */
using DorneBex.Core;
using DorneBex.DataSync;
using DorneBex.Licensing;
using DorneBex.Licensing.Model.Interfaces;
using DorneBex.Licensing.Services;
using DorneBex.Licensing.Services.Interfaces;
using DorneBex.Licensing.Subscription.Interfaces;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.Licensing;

/// <summary>
/// Provides a mechanism to get a licensed authorization token.  This is a special provider for handling scenarios where licensing information
/// is being used for authorization.
/// </summary>
[Injectable(InjectAs.Singleton)]
[Injectable<DorneBex.Licensing.Services.Interfaces.IAuthorizationTokenProvider>(InjectAs.ForwardSingleton)]
[Injectable<DorneBex.DataSync.IAuthorizationTokenProvider>(InjectAs.ForwardSingleton)]
public class BackendAuthorizationTokenProvider : AuthorizationTokenProvider, DorneBex.DataSync.IAuthorizationTokenProvider
{
    private readonly IAccountManager _accountManager;

    public BackendAuthorizationTokenProvider(IAccountManager accountManager, ILicensingSettings licensingSettings, IAuthenticationService authenticationService,
        ILicenseManagerService licenseTokenManager, ISettings settings, ILoggerFactory loggerFactory)
        : base(accountManager, authenticationService, licenseTokenManager, loggerFactory, licensingSettings.PrimaryProduct)
    {
        _accountManager = accountManager.ThrowIfNull();

        // Read once here, so later changes to the setting are not seen by this instance.
        BackendUri = settings.GetBackendUri();
    }

    public Uri BackendUri { get; }

    public Task<string> GetLicensedToken(ResilienceOptions? options = null)
    {
        // With null options all four policy values become 0. A missing field also gives 0, so
        // options setting only NumberOfRetries = 3 give 3 retries, a 0 ms interval and no break.
        return base.GetLicensedToken(new PollyRetryPolicyOptions
        {
            DurationOfBreakInSeconds = options?.DurationOfBreakInSeconds ?? 0,
            ExceptionsAllowedBeforeBreaking = options?.ExceptionsAllowedBeforeBreaking ?? 0,
            NumberOfRetries = options?.NumberOfRetries ?? 0,
            RetryIntervalInMilliseconds = options?.RetryIntervalInMilliseconds ?? 0
        });
    }

    public void MarkLicenseTokenAsStale()
    {
        // Marks the token held by the primary license manager, not anything held by this provider.
        _accountManager.PrimaryLicenseManager.MarkLicenseTokenAsStale();
    }
}
