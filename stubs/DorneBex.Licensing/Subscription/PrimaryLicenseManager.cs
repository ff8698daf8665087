// Stands in for the maker's licence manager of the primary product (DorneBex.Licensing.Subscription): the selected licence of the signed-in account.
using DorneBex.Licensing.Model;
using DorneBex.Licensing.Subscription.Interfaces;

namespace DorneBex.Licensing.Subscription;

public class PrimaryLicenseManager : IPrimaryLicenseManager
{
    private readonly IAccountManager _accountManager;

    public PrimaryLicenseManager(IAccountManager accountManager)
    {
        _accountManager = accountManager ?? throw new ArgumentNullException(nameof(accountManager));
    }

    public LicenseAssignment? SelectedLicense => _accountManager.ActiveAccount?.LicenseAssignments?.FirstOrDefault(a => a.IsSelected);

    public event EventHandler<AsyncEventArgs>? SelectedLicenseChanged;

    /// <summary>
    /// Never raised: no licence server issues tokens here.
    /// </summary>
    public event EventHandler<AsyncEventArgs>? AcquireLicenseCompleted;

    /// <summary>
    /// Never raised: no licence server refreshes tokens here.
    /// </summary>
    public event EventHandler<AsyncEventArgs>? TokenRefreshFailed;

    /// <summary>
    /// Never raised: no licence server refreshes tokens here.
    /// </summary>
    public event EventHandler<AsyncEventArgs>? TokenRefreshSucceeded;

    internal Task RaiseSelectedLicenseChanged() => SelectedLicenseChanged.InvokeAsync(this);

    /// <summary>
    /// The selected licence's token no longer counts until the licence server issues a new one.
    /// </summary>
    public void MarkLicenseTokenAsStale()
    {
        if (SelectedLicense is { } license)
        {
            license.LicenseToken = null;
        }
    }

    public Task<bool> CurrentUserHasValidLicenseSelectedAsync()
    {
        var account = _accountManager.ActiveAccount;
        var token = SelectedLicense?.LicenseToken;
        return Task.FromResult(account is { IsActive: true } && token is not null && token.ExpiresAt > DateTimeOffset.UtcNow);
    }
}
