using ELBELIA.Devices;

namespace ELBELIA.Plugins
{
    /// <summary>
    /// A plugin that adds services to the application and is no device.
    /// </summary>
    public interface IServicePlugin : IEnableable
    {
    }
}
