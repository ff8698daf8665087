using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Gives the id of the harvest session in progress and the data source it is saved under.
    /// </summary>
    public interface IHarvestSessionProvider
    {
        IDataSourceProperty SessionIdDataSource { get; }

        /// <summary>The current session id, or null if no session is active.</summary>
        string GetCurrentSessionId();
    }
}
