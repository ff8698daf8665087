/*
 * Backs the licensing area: the active user name, the active organization, whether the selected
 * license is valid, and a Manage command that opens an account details screen. OnAppeared runs the
 * startup license flow first, then reads the license state and updates the active account. The
 * constructor subscribes to ActiveAccountMessage, so the displayed names refresh whenever that
 * message arrives. Manage is disabled while a dialog shows and keeps at most one account details
 * screen open at a time.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ELBELIA.Alta.Navigation;
using ELBELIA.Alta.Messaging;
using DorneBex.Core;
using DorneBex.Licensing.Subscription.Interfaces;
using DorneBex.Mvvm;
using DorneBex.Mvvm.ViewModel;
using Microsoft.Extensions.Logging;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Licensing;
using DorneBex.Mvvm.Notification;
using DorneBex.WebApi.Shared.Models.Token;
using ELBELIA.Alta.ViewModels.Licensing;

namespace ELBELIA.Alta.ViewModels;

[Injectable(InjectAs.Transient)]
public partial class LicensingViewModel : ViewModelBase
{
    private readonly IAccountManager _accountManager;
    private readonly IApplication _application;
    private readonly ILicenseFlowManager _licenseFlowManager;
    private readonly IViewNavigation _viewNavigation;
    
    /// <summary>
    /// Holds the account details screen now shown, or null. It is only set and cleared through
    /// Interlocked.CompareExchange, so at most one instance is held.
    /// </summary>
    private AccountDetailsMessage _accountDetailsMessage;
    private string _activeUserName;
    private bool _userHasActiveLicense;
    private string _activeOrganization;



    public LicensingViewModel(ILicenseFlowManager licenseFlowManager,
                              IAccountManager accountManager,
                              IApplication application,
                              IViewNavigation viewNavigation,
                              ILogger<LicensingViewModel> logger) : base(logger)
    {
        _viewNavigation = viewNavigation ?? throw new ArgumentNullException(nameof(viewNavigation));
        _accountManager = accountManager ?? throw new ArgumentNullException(nameof(accountManager));
        _application = application ?? throw new ArgumentNullException(nameof(application));
        _licenseFlowManager = licenseFlowManager ?? throw new ArgumentNullException(nameof(licenseFlowManager));

        // The weak registration means the messenger does not keep this view model alive.
        WeakReferenceMessenger.Default.RegisterSafe<ActiveAccountMessage>(this, OnActiveAccountMessageReceived);
    }

    public string ActiveUserName
    {
        get => _activeUserName;
        private set => SetProperty(ref _activeUserName, value);
    }

    public string ActiveOrganization
    {
        get => _activeOrganization;
        private set => SetProperty(ref _activeOrganization, value);
    }

    public bool UserHasActiveLicense
    {
        get => _userHasActiveLicense;
        private set => SetProperty(ref _userHasActiveLicense, value);
    }

    public async Task OnAppeared()
    {
        // CanManage reads dialog visibility, so every change to it re-evaluates Manage's
        // CanExecute. The subscription is disposed along with this view model.
        _viewNavigation.ObserveIsDialogShowing()
                       .Subscribe(_ =>
                       {
                           ManageCommand.InvalidateCanExecute();
                       })
                       .DisposeWith(this);
        
        // Awaited before reading license state, so the values below reflect the outcome of the
        // startup flow.
        await _licenseFlowManager.RunStartupFlowAsync()
                                 .ConfigureAwait(false);

        UserHasActiveLicense = await _accountManager.PrimaryLicenseManager.CurrentUserHasValidLicenseSelectedAsync().ConfigureAwait(false);
        ActiveAccountMessage.UpdateActiveAccount(_accountManager.ActiveAccount);

        var appLicense = _accountManager.PrimaryLicenseManager?.SelectedLicense;

        // Warns only when a valid license is selected but does not cover the app's major.minor
        // version. The max version in the text comes from the token's application-specific data
        // and is blank if that data is absent.
        if (UserHasActiveLicense && !LicenseValidator.LicenseSupportsVersion(_application.Info.VersionMajorMinor, appLicense))
        {
            ToastNotificationPost.SendError($"Application version {_application.Info.VersionMajorMinor} is not supported by the selected license,\r\nwhich only supports up to version {appLicense.LicenseToken.GetApplicationSpecificData<MelbevoSpecificData>()?.ApplicationMaxVersion}.");
        }
    }

    private bool CanManage()
    {
        return !_viewNavigation.IsDialogShowing();
    }

    [RelayCommand(CanExecute = nameof(CanManage))]
    private async Task Manage()
    {
        // Checked again because the command may run while its CanExecute state is stale.
        if (_viewNavigation.IsDialogShowing())
        {
            return;
        }

        // While a harvest screen is anywhere in the navigation stack, a warning toast is shown
        // instead of the screen.
        if (_viewNavigation.IsScreenInStack<HarvestMessage>())
        {
            await ToastNotification.ShowWarning(Resource.LicensingViewModel_Exit_harvest_to_manage_the_logged_in_user)
                                   .ConfigureAwait(false);
            return;
        }
        
        var m = new AccountDetailsMessage();

        // m is stored only if no screen is held. Otherwise m is disposed and nothing opens; for
        // example, a double click opens just one screen.
        if (Interlocked.CompareExchange(ref _accountDetailsMessage, m, null) != null)
        {
            await m.TryDisposeAsync();
            return;
        }

        // On hide, the field is cleared only if it still holds this message, so a later screen is
        // never cleared by an earlier screen's callback.
        m.AfterHidden(message => Interlocked.CompareExchange(ref _accountDetailsMessage, null, message));

        await _accountDetailsMessage.Show()
                                    .ConfigureAwait(false);
    }

    private void OnActiveAccountMessageReceived(object recipient, ActiveAccountMessage message)
    {
        // Falls back to resource strings when no license is selected or when the message carries
        // no user account.
        ActiveOrganization = _accountManager.PrimaryLicenseManager.SelectedLicense != null ? _accountManager.PrimaryLicenseManager.SelectedLicense.OrganizationName : Resource.LicensingViewModel_Select_License;
        ActiveUserName = message.ActiveUserAccount?.FullName ?? Resource.LicensingViewModel_Select_Account;
    }
}
