using System.Collections.Generic;
using ELBELIA.Devices;

namespace ELBELIA.Alta.Plugins
{
    /// <summary>
    /// The application's way to the loaded plugins: their facades and the enabled devices.
    /// </summary>
    public interface IPluginAccessor
    {
        PluginFacades Plugins { get; }

        IList<IDevice> AllEnabledDeviceInterfaces { get; }
    }
}
