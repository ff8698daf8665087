// Stands in for DorneBex.Licensing.Model.UserAccount (the maker's licensing library): a signed-in user and the licences assigned to them.
namespace DorneBex.Licensing.Model;

public class UserAccount
{
    public string Id { get; init; } = string.Empty;

    public string Email { get; init; } = string.Empty;

    public string? FullName { get; init; }

    public bool IsActive { get; init; }

    public IReadOnlyList<LicenseAssignment>? LicenseAssignments { get; init; }
}
