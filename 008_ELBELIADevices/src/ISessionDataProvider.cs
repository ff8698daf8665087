using System.Collections.Generic;

namespace ELBELIA.Devices
{
    /// <summary>
    /// A plugin service that adds its data to the record of each harvest session.
    /// </summary>
    public interface ISessionDataProvider
    {
        string SessionProviderName { get; }

        bool IsSessionDataEnabled { get; }

        IReadOnlyDictionary<string, object> GetSessionData();
    }
}
