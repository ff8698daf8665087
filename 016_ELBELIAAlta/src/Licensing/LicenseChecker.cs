/*
 * Checks whether the active account holds the required license scopes and reports the outcome as a
 * LicenseCheck. It gathers the registered plugin license validators from the plugin registry. It
 * passes them, with the application and account manager, to
 * LicenseRequiredNotification.DetermineAndShow, which decides whether a notification is needed and
 * shows it.
 */
using ELBELIA.Alta.Plugins;
using ELBELIA.Devices;
using DorneBex.Core;
using DorneBex.Licensing.Subscription.Interfaces;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.WebApi.Shared.Models.Enums;
using ELBELIA.Plugins.Hosting;

namespace ELBELIA.Alta.Licensing;

[Injectable(InjectAs.Singleton)]
[Injectable<ILicenseChecker>(InjectAs.ForwardSingleton)]
public sealed class LicenseChecker : ILicenseChecker
{
    #region Fields -----------------------------------------------------

    // Injected services
    private readonly IAccountManager _accountManager;
    private readonly IApplication _application;
    private readonly IPluginRegistry _pluginRegistry;

    #endregion Fields --------------------------------------------------

    #region Constructor ------------------------------------------------

    /// <summary>
    /// Creates a new instance of the <see cref="LicenseChecker"/> class.
    /// </summary>
    public LicenseChecker(IApplication application, IAccountManager accountManager, IPluginRegistry pluginRegistry)
    {
        // Every dependency is required, so a null argument fails at construction rather than later
        // during a check.
        _application = application ?? throw new ArgumentNullException(nameof(application));
        _accountManager = accountManager ?? throw new ArgumentNullException(nameof(accountManager));
        _pluginRegistry = pluginRegistry ?? throw new ArgumentNullException(nameof(pluginRegistry));
    }

    #endregion Constructor ---------------------------------------------

    #region API --------------------------------------------------------

    /// <inheritdoc />
    public async Task<LicenseCheck> CheckLicense(string notificationMessage, LicenseScope[] requiredScopes, NotificationType notificationType = NotificationType.Warning)
    {
        // Each registered validator entry is reduced to its ServiceInterface, so the helper
        // receives the validators themselves rather than their registrations.
        IEnumerable<IPluginLicenseValidator> plugins = _pluginRegistry.GetServices<IPluginLicenseValidator>(true).Select(s => s.ServiceInterface);
        Notification? notification = await LicenseRequiredNotification.DetermineAndShow(_application, _accountManager, notificationMessage, requiredScopes, plugins, notificationType);

        // A returned notification means the check failed, and it is kept in the result. No
        // notification means the required scopes are satisfied.
        return notification is not null ? new LicenseCheck(false, notification) : new LicenseCheck(true, null);
    }

    #endregion API-----------------------------------------------------
}
