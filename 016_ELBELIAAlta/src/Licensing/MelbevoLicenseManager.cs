/*
 * Licenses plugins against the license selected in the active account's primary license manager.
 * GetLicense marks a plugin Active only when the selected token's Melbevo-specific data lists a
 * plugin code containing the plugin's token. CheckLicenseValidity builds on GetLicense and also
 * checks the plugin version; on failure it posts an error toast and throws
 * PluginNotLicensedException. Account changes, license selection, acquisition and token refresh
 * outcomes are all forwarded to listeners as PluginScopesUpdated.
 */
using AsyncAwaitBestPractices;
using ELBELIA.Alta.Messaging;
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Plugins.Licensing;
using DorneBex.Core;
using DorneBex.Licensing;
using DorneBex.Licensing.Model;
using DorneBex.Licensing.Subscription.Interfaces;
using DorneBex.WebApi.Shared.Models.Token;
using Microsoft.Extensions.Logging;
using ELBELIA.Plugins;

namespace ELBELIA.Alta.Licensing;

/// <summary>
/// MelbevoPlatform manager for authentication / authorization / licensing.
/// </summary>
[Injectable<IPluginLicenseManager>(InjectAs.Singleton)]
public class MelbevoLicenseManager : IPluginLicenseManager
{
    // Injected services
    private readonly IAccountManager _accountManager;
    /// <summary>
    /// Created lazily by CurrentPlatform on first read and reused afterwards.
    /// </summary>
    private MelbevoPlatform _currentPlatform;
    private readonly ILogger<MelbevoLicenseManager> _logger;

    /// <summary>
    /// Creates a new instance of the <see cref="MelbevoLicenseManager"/> class.
    /// </summary>
    /// <param name="accountManager">The account manager from alta core</param>
    /// <param name="logger">The logging service</param>
    public MelbevoLicenseManager(IAccountManager accountManager, ILogger<MelbevoLicenseManager> logger)
    {
        _accountManager = accountManager.ThrowIfNull(nameof(accountManager));
        _logger = logger.ThrowIfNull(nameof(logger));

        // All five events funnel into RefreshUserScopes, so listeners hear of any change that may
        // alter the licensed plugin codes.
        _accountManager.PrimaryLicenseManager.SelectedLicenseChanged += RefreshUserScopes;
        _accountManager.ActiveAccountChanged += RefreshUserScopes;
        _accountManager.PrimaryLicenseManager.AcquireLicenseCompleted += RefreshUserScopes;
        _accountManager.PrimaryLicenseManager.TokenRefreshFailed += RefreshUserScopes;
        _accountManager.PrimaryLicenseManager.TokenRefreshSucceeded += RefreshUserScopes;
    }

    private void RefreshUserScopes(object? sender, AsyncEventArgs? e)
    {
        // The raise runs through the incoming args' HandleAsync and is not awaited, so the account
        // event's raiser does not wait for PluginScopesUpdated subscribers.
        e.HandleAsync(async () => { await RaisePluginScopesUpdated(); }).SafeFireAndForget();
    }

    /// <inheritdoc />
    public DorneBex.Licensing.Platform CurrentPlatform
    {
        get { return _currentPlatform ??= new MelbevoPlatform(); }
    }

    /// <inheritdoc />
    public bool DemoEnabled => true;

    /// <inheritdoc />
    public event EventHandler<AsyncEventArgs?>? PluginScopesUpdated;

    private async Task RaisePluginScopesUpdated()
    {
        // With no subscribers, nothing is raised.
        if (PluginScopesUpdated != null)
        {
            await PluginScopesUpdated.InvokeAsync(this, new AsyncEventArgs());
        }
    }

    /// <inheritdoc />
    public async Task<IPluginLicense?> GetLicense(PluginManifest pluginManifest)
    {
        // The account is refreshed first so that the selected license read next reflects the
        // latest state.
        await _accountManager.RefreshActiveUserAccount();

        LicenseToken? selectedLicenseToken = _accountManager.PrimaryLicenseManager.SelectedLicense?.LicenseToken;
        if (selectedLicenseToken == null)
        {
            // Without a selected license token, the plugin is inactive with an empty scope entry.
            return new PluginLicense(pluginManifest, PluginLicenseState.Inactive, string.Empty);
        }

        // Ensure the license is one of the suppoted/licensed plugins
        string? scopeEntry = selectedLicenseToken.GetApplicationSpecificData<MelbevoSpecificData>()?.LicensedPluginCodes?.FirstOrDefault(x => x.Contains(pluginManifest.PluginToken, StringComparison.OrdinalIgnoreCase));
        // The match is a case-insensitive substring test, so token "abc" matches a code "ABC-PRO".
        // The first matching code becomes the scope entry; no match leaves the plugin inactive
        // with a null entry.
        return new PluginLicense(pluginManifest, scopeEntry is not null ? PluginLicenseState.Active : PluginLicenseState.Inactive, scopeEntry);
    }

    /// <inheritdoc />
    public async Task CheckLicenseValidity(PluginManifest pluginManifest)
    {
        IPluginLicense? license = await GetLicense(pluginManifest);
        // GetLicense refreshes the account again, so this check uses current license data.
        if (license is null || license.PluginLicenseState != PluginLicenseState.Active)
        {
            ToastNotificationPost.SendError(string.Format(Properties.Resource.PluginVerifier_VerifyLicense_The_license_is_not_active_for__0__, pluginManifest.DisplayName),
                Properties.Resource.MelbevoLicenseManager_PluginLicenseNotFoundCaption);

            throw new PluginNotLicensedException(PluginLicenseState.Inactive, string.Format(Properties.Resource.PluginVerifier_VerifyLicense_The_license_is_not_active_for__0__, pluginManifest.DisplayName));
        }

        // Allow a licensed plugin if the plugin's major version matches the license token's major version
        if (_accountManager.PrimaryLicenseManager.SelectedLicense is null || !LicenseValidator.LicenseSupportsVersion(pluginManifest.PluginVersion, _accountManager.PrimaryLicenseManager.SelectedLicense))
        {
            // The maximum application version shown may be null when the selection, token or
            // Melbevo data is missing.
            string message = string.Format(Properties.Resource.MelbevoLicenseManager_PluginVersionMismatchErrorMessage, pluginManifest.DisplayName, pluginManifest.PluginVersion, _accountManager.PrimaryLicenseManager.SelectedLicense?.LicenseToken?.GetApplicationSpecificData<MelbevoSpecificData>()?.ApplicationMaxVersion);

            string messageCaption = Properties.Resource.MelbevoLicenseManager_PluginVersionNotSupportedCaption;

            ToastNotificationPost.SendError(message, messageCaption);

            // Both failure paths post an error toast before throwing, so the user sees the reason
            // even if the exception is caught.
            throw new PluginNotLicensedException(PluginLicenseState.Inactive, message);
        }

        _logger.LogDebug("License is active for {PluginToken} ({DisplayName}) ", pluginManifest.PluginToken, pluginManifest.DisplayName);
    }

    /// <inheritdoc />
    public bool IsFeatureEnabled(string featureName)
    {
        // The feature name is not consulted: any selected license that has a token enables every
        // feature.
        return _accountManager.PrimaryLicenseManager.SelectedLicense?.HasLicenseToken ?? false;
    }
}
