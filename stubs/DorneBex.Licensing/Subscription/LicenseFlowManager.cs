// Stands in for the maker's sign-in and licence selection flow (DorneBex.Licensing.Subscription): a plain stand-in, with no sign-in service there is nothing to show, so the flow only refreshes the account.
using DorneBex.Licensing.Subscription.Interfaces;

namespace DorneBex.Licensing.Subscription;

public class LicenseFlowManager : ILicenseFlowManager
{
    private readonly IAccountManager _accountManager;

    public LicenseFlowManager(IAccountManager accountManager)
    {
        _accountManager = accountManager ?? throw new ArgumentNullException(nameof(accountManager));
    }

    public async Task RunStartupFlowAsync()
    {
        await _accountManager.RefreshActiveUserAccount().ConfigureAwait(false);
    }
}
