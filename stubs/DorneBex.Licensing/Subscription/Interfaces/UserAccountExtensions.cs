// Stands in for the maker's licensing library's account helpers (DorneBex.Licensing.Subscription.Interfaces).
using DorneBex.Licensing.Model;

namespace DorneBex.Licensing.Subscription.Interfaces;

public static class UserAccountExtensions
{
    /// <summary>
    /// Cloud access needs a selected, non-perpetual licence whose token has not expired.
    /// </summary>
    public static bool HasCloudAccess(this UserAccount? account)
    {
        return account?.LicenseAssignments?.Any(a => a.IsSelected && !a.IsPerpetual && a.LicenseToken is { } token && token.ExpiresAt > DateTimeOffset.UtcNow) ?? false;
    }
}
