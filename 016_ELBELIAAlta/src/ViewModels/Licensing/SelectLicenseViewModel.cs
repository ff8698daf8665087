using CommunityToolkit.Mvvm.Input;
using DorneBex.Core;
using DorneBex.Licensing.Model;
using DorneBex.Licensing.Subscription.Interfaces;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;

namespace ELBELIA.Alta.ViewModels.Licensing;

/// <summary>
/// The licences assigned to the signed-in account and the one selected; a licence counts only with the token the licence server issues.
/// </summary>
[Injectable(InjectAs.Transient)]
public sealed partial class SelectLicenseViewModel(IAccountManager accountManager, ILogger<SelectLicenseViewModel> logger)
    : ScreenViewModel<SelectLicenseMessage>(logger)
{
    private readonly IAccountManager _accountManager = accountManager ?? throw new ArgumentNullException(nameof(accountManager));

    public IReadOnlyList<LicenseAssignment> Licenses => _accountManager.ActiveAccount?.LicenseAssignments ?? [];

    public LicenseAssignment? SelectedLicense => _accountManager.PrimaryLicenseManager.SelectedLicense;

    [RelayCommand]
    private Task Close() => Message?.TryHide() ?? Task.CompletedTask;
}
