using CommunityToolkit.Mvvm.Input;
using DorneBex.Core;
using DorneBex.Licensing.Model;
using DorneBex.Licensing.Subscription.Interfaces;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels.Licensing;

/// <summary>
/// The signed-in account and its organisation; signing in is the account service's, so this screen only shows the state.
/// </summary>
[Injectable(InjectAs.Transient)]
public sealed partial class AccountDetailsViewModel(IAccountManager accountManager, ILogger<AccountDetailsViewModel> logger)
    : ScreenViewModel<AccountDetailsMessage>(logger)
{
    private readonly IAccountManager _accountManager = accountManager ?? throw new ArgumentNullException(nameof(accountManager));

    public UserAccount? ActiveAccount => _accountManager.ActiveAccount;

    public string? OrganizationName => _accountManager.PrimaryLicenseManager.SelectedLicense?.OrganizationName;

    [RelayCommand]
    private Task Close() => Message?.TryHide() ?? Task.CompletedTask;
}
