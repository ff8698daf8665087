using DorneBex.Mvvm.Notification;

namespace ELBELIA.Alta.Licensing;

/// <summary>
/// Outcome of a licence check: licensed, or the notification that was shown instead.
/// </summary>
public record LicenseCheck(bool IsLicensed, Notification? Notification);
