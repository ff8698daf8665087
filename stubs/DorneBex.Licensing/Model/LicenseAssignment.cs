// Stands in for DorneBex.Licensing.Model.LicenseAssignment (the maker's licensing library): one licence of a subscription assigned to a user.
using DorneBex.WebApi.Shared.Models.Token;

namespace DorneBex.Licensing.Model;

public class LicenseAssignment
{
    public string SubscriptionId { get; init; } = string.Empty;

    public string? OrganizationName { get; init; }

    public bool IsSelected { get; set; }

    /// <summary>
    /// A perpetual licence carries no cloud access.
    /// </summary>
    public bool IsPerpetual { get; init; }

    /// <summary>
    /// Null until the licence server has issued a token for this licence.
    /// </summary>
    public LicenseToken? LicenseToken { get; set; }

    public bool HasLicenseToken => LicenseToken is not null;
}
