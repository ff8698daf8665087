// Stands in for the maker's data sync library's account helpers (DorneBex.DataSync): the signed-in account as a project user.
using DorneBex.DataSync.Model;
using DorneBex.Licensing.Subscription.Interfaces;

namespace DorneBex.DataSync;

public static class AccountManagerExtensions
{
    /// <summary>
    /// The signed-in account with the given role, or the local user when no one is signed in.
    /// </summary>
    public static async Task<IProjectUser> GetActiveUserInfo(this IAccountManager accountManager, Role role)
    {
        var account = await accountManager.RefreshActiveUserAccount().ConfigureAwait(false);
        return account is null ? ProjectUser.LocalUser : new AuthenticatedProjectUser(account, role);
    }
}
