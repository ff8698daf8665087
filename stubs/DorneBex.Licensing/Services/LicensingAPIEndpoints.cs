// Stands in for DorneBex.Licensing.Services.LicensingAPIEndpoints (the maker's licensing library): paths of the licensing API.
namespace DorneBex.Licensing.Services;

public static class LicensingAPIEndpoints
{
    public static string GetSubscriptionUsers(string subscriptionId) => $"subscriptions/{Uri.EscapeDataString(subscriptionId)}/users";
}
