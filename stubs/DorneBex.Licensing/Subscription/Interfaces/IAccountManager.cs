// Stands in for DorneBex.Licensing.Subscription.Interfaces.IAccountManager (the maker's licensing library): the signed-in account and its licences.
using DorneBex.Licensing.Model;
using DorneBex.WebApi.Shared.Models.Enums;

namespace DorneBex.Licensing.Subscription.Interfaces;

public interface IAccountManager
{
    UserAccount? ActiveAccount { get; }

    IPrimaryLicenseManager PrimaryLicenseManager { get; }

    event EventHandler<AsyncEventArgs>? ActiveAccountChanged;

    Task<UserAccount?> RefreshActiveUserAccount();

    Task<bool> ActiveUserHasAccessTo(LicenseScope scope);

    Task<bool> CurrentUserHasValidLicenseSelectedAsync();
}
