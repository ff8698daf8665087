namespace ELBELIA.Alta.Licensing;

/// <summary>
/// A user of a licence subscription, as the licensing API lists them; equal by value.
/// </summary>
public record CloudUser(string DisplayName, string Email);
