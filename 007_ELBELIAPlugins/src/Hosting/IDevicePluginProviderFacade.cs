using System;
using System.Collections.Generic;
using ELBELIA.Devices;

namespace ELBELIA.Plugins.Hosting
{
    /// <summary>
    /// Defines the interface requirements for a type that defines a facade for a device plugin hosting host.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IDevicePluginProviderFacade<T> : IDevicePluginProviderFacade, IPluginRegistryPluginFacade<T> where T : class, IDevice
    {
        /// <summary>
        /// Gets the enabled interfaces.
        /// </summary>
        /// <value>
        /// The enabled interfaces.
        /// </value>
        IList<T> EnabledInterfaces { get; }

        /// <summary>
        /// Gets the enabled plugins.
        /// </summary>
        /// <value>
        /// The enabled plugins.
        /// </value>
        IList<IPlugin<T>> EnabledPlugins { get; }
    }

    /// <summary>
    /// Defines the interface requirements for a type that defines a facade for a device plugin hosting host.
    /// </summary>
    public interface IDevicePluginProviderFacade : IPluginLoadNotifier
    {
        /// <summary>
        /// Occurs when a device is disabled.
        /// </summary>
        event EventHandler<DisabledEventArgs> DeviceDisabled;

        /// <summary>
        /// Occurs when a device is enabled.
        /// </summary>
        event EventHandler<EnabledEventArgs> DeviceEnabled;

        /// <summary>
        /// Occurs when a device is halted.
        /// </summary>
        event EventHandler<HaltedEventArgs> DeviceHalted;

        /// <summary>
        /// Occurs when a device is resumed.
        /// </summary>
        event EventHandler DeviceResumed;

        /// <summary>
        /// Occurs when an error occured.
        /// </summary>
        event EventHandler<ErrorEventArgs> ErrorOccured;

        /// <summary>
        /// Occurs when a warning occured.
        /// </summary>
        event EventHandler<WarningEventArgs> WarningOccurred;


        /// <summary>
        /// Gets the plugin registry.
        /// </summary>
        /// <value>
        /// The registry.
        /// </value>
        IPluginRegistry Registry { get; }
    }
}
