using DorneBex.Mvvm.Notification;
using DorneBex.WebApi.Shared.Models.Enums;

namespace ELBELIA.Alta.Licensing;

/// <summary>
/// Checks that the active user holds the licence scopes an action needs, telling the user when not.
/// </summary>
public interface ILicenseChecker
{
    Task<LicenseCheck> CheckLicense(string notificationMessage, LicenseScope[] requiredScopes, NotificationType notificationType = NotificationType.Warning);
}
