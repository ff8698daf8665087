// Stands in for the maker's account manager (DorneBex.Licensing.Subscription): a plain stand-in, no account service is reachable, so no one is signed in unless the caller signs someone in.
using DorneBex.Licensing.Model;
using DorneBex.Licensing.Subscription.Interfaces;
using DorneBex.WebApi.Shared.Models.Enums;

namespace DorneBex.Licensing.Subscription;

public class AccountManager : IAccountManager
{
    private readonly PrimaryLicenseManager _primaryLicenseManager;

    public AccountManager()
    {
        _primaryLicenseManager = new PrimaryLicenseManager(this);
    }

    public UserAccount? ActiveAccount { get; private set; }

    public IPrimaryLicenseManager PrimaryLicenseManager => _primaryLicenseManager;

    public event EventHandler<AsyncEventArgs>? ActiveAccountChanged;

    /// <summary>
    /// There is no account service to refresh from, so the account stays as it was set.
    /// </summary>
    public Task<UserAccount?> RefreshActiveUserAccount() => Task.FromResult(ActiveAccount);

    public async Task<bool> ActiveUserHasAccessTo(LicenseScope scope)
    {
        return await CurrentUserHasValidLicenseSelectedAsync().ConfigureAwait(false)
               && _primaryLicenseManager.SelectedLicense!.LicenseToken!.Scopes.Contains(scope);
    }

    public Task<bool> CurrentUserHasValidLicenseSelectedAsync() => _primaryLicenseManager.CurrentUserHasValidLicenseSelectedAsync();

    /// <summary>
    /// Signs an account in or (with null) out, and waits for the handlers of the account and licence changes.
    /// </summary>
    public async Task SetActiveAccountAsync(UserAccount? account)
    {
        ActiveAccount = account;
        await ActiveAccountChanged.InvokeAsync(this).ConfigureAwait(false);
        await _primaryLicenseManager.RaiseSelectedLicenseChanged().ConfigureAwait(false);
    }
}
