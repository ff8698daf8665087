namespace ELBELIA.Alta.Licensing;

/// <summary>
/// Lists the users of a licence subscription.
/// </summary>
public interface ICloudProjectUsersManager
{
    Task<List<CloudUser>> GetSubscriptionUsers(string subscriptionId);
}
