using DorneBex.Licensing.Subscription.Interfaces;
using DorneBex.Mvvm;
using DorneBex.Mvvm.Notification;
using DorneBex.WebApi.Shared.Models.Enums;
using ELBELIA.Alta.Plugins;

namespace ELBELIA.Alta.Licensing;

/// <summary>
/// Tells the user that an action needs a licence the active account does not hold.
/// </summary>
public static class LicenseRequiredNotification
{
    /// <summary>
    /// Returns null when the account holds every required scope and every plugin validator agrees;
    /// otherwise shows the message and returns the notification shown.
    /// </summary>
    public static async Task<Notification?> DetermineAndShow(IApplication application, IAccountManager accountManager, string message,
        LicenseScope[] requiredScopes, IEnumerable<IPluginLicenseValidator>? pluginValidators = null, NotificationType type = NotificationType.Warning)
    {
        bool licensed = true;
        foreach (LicenseScope scope in requiredScopes)
        {
            licensed &= await accountManager.ActiveUserHasAccessTo(scope).ConfigureAwait(false);
        }

        foreach (IPluginLicenseValidator validator in pluginValidators ?? [])
        {
            licensed &= await validator.ValidateLicense().ConfigureAwait(false);
        }

        if (licensed)
        {
            return null;
        }

        return type == NotificationType.Error
            ? UserNotification.SendError(message, "License required")
            : UserNotification.SendWarning(message, "License required");
    }
}
