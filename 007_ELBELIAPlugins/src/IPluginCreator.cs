using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Plugins.Services;

namespace ELBELIA.Plugins
{
    /// <summary>
    /// Defines what a plugin creator must do.
    /// </summary>
    public interface IPluginCreator
    {
        /// <summary>
        /// Gets data that should be used in the host configurations.
        /// </summary>
        /// <value>
        /// The configuration data.
        /// </value>
        IReadOnlyDictionary<string, object> ConfigurationData => null;

        /// <summary>
        /// Creates the plugin based off of the specified <see cref="PluginConfiguration" />
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        IEnableable CreatePlugin(PluginConfiguration configuration) => CreatePlugin(configuration, null).GetAwaiter().GetResult();

        /// <summary>
        /// The program's form: the plugin is created with the application's services. A creator
        /// implements one of the two forms; each falls back on the other.
        /// </summary>
        Task<IEnableable> CreatePlugin(PluginConfiguration configuration, IServiceProvider serviceProvider) => Task.FromResult(CreatePlugin(configuration));

        /// <summary>
        /// Destroys the plugin.
        /// </summary>
        void DestroyPlugin()
        {
        }

        /// <summary>
        /// Registers the services.
        /// </summary>
        /// <param name="serviceRegistrar">The service registrar.</param>
        void RegisterServices(IPluginServiceRegistrar serviceRegistrar);
    }
}
