using System;

namespace ELBELIA.Plugins.Hosting
{
    /// <summary>
    /// Provides event data for when a plugin is added to the registry.
    /// </summary>
    public class PluginRegistrationEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="PluginRegistrationEventArgs" />.
        /// </summary>
        /// <param name="pluginObject">The plugin being added.</param>
        /// <param name="pluginType">The interface type of <paramref name="pluginObject" />.</param>
        public PluginRegistrationEventArgs(IPlugin pluginObject, Type pluginType)
        {
            PluginObject = pluginObject;
            // Both values are stored as given, with no null check.
            PluginType = pluginType;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The plugin object being added.
        /// </summary>
        public IPlugin PluginObject { get; private set; }

        /// <summary>
        /// The interface type registered with the plugin.
        /// </summary>
        public Type PluginType { get; private set; }

        #endregion Properties
    }
}
