using System;
using System.Threading.Tasks;
using ELBELIA.Devices;

namespace ELBELIA.Plugins
{
    /// <summary>
    /// Defines what a plugin must "do".
    /// </summary>
    public interface IPlugin : IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// The program's form: a plugin that has nothing to release asynchronously is disposed at once.
        /// </summary>
        ValueTask IAsyncDisposable.DisposeAsync()
        {
            Dispose();
            return ValueTask.CompletedTask;
        }

        /// <summary>
        /// Called when this plugin is disposed.
        /// </summary>
        event EventHandler Disposed;

        /// <summary>
        /// Called when the load state of this plugin changes.
        /// </summary>
        event EventHandler LoadStateChanged;

        /// <summary>
        /// Gets the configuration of this plugin.
        /// </summary>
        PluginConfiguration Configuration { get; }

        /// <summary>
        /// Gets the creator of this plugin.
        /// </summary>
        IPluginCreator Creator { get; }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        string DisplayName { get; }

        /// <summary>
        /// Gets the plugin device image (icon).
        /// </summary>
        /// <value>
        /// The plugin device image as a relative <see cref="Uri"/> to the plugin location as a string.
        /// </value>
        string Image { get; }

        /// <summary>
        /// If the plugin creation could not succeed, then the error can be retrieved from this property.
        /// </summary>
        /// <value>
        /// The exception.
        /// </value>
        Exception LoadError { get; }

        /// <summary>
        /// If the plugin could not be loaded, the error message can be retrieved from this property.
        /// </summary>
        /// <value>
        /// The load error message, or <see langword="null"/> if no error occurred.
        /// </value>
        string LoadErrorMessage { get; }

        /// <summary>
        /// Gets the load state of this plugin.
        /// </summary>
        PluginLoadState LoadState { get; }

        /// <summary>
        /// Gets the manifest for this plugin.
        /// </summary>
        PluginManifest Manifest { get; }

        /// <summary>
        /// Gets the Alta-specific name of the plugin.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; }

        /// <summary>
        /// Gets the plugin hardware obtained from the creator.
        /// </summary>
        /// <value>
        /// The plugin interface.
        /// </value>
        IEnableable PluginInterface { get; }

        /// <summary>
        /// Gets the type of the plugin interface.
        /// </summary>
        /// <value>
        /// The type of the plugin interface.
        /// </value>
        Type PluginInterfaceType { get; }

        /// <summary>
        /// Gets a delegate that can be used to "repair" the plugin if it should fail.
        /// </summary>
        /// <value>
        /// The repair function.
        /// </value>
        Func<Task<string>> RepairFunction { get; }

        /// <summary>
        /// Gets a message addressing how to repair the plugin if it is required to do so.
        /// </summary>
        /// <value>
        /// The repair message.
        /// </value>
        string RepairMessage { get; }


        /// <summary>
        /// Gets a value indicating whether this <see cref="IPlugin" /> requires a GrainGage Device.
        /// </summary>
        /// <value>
        ///   <c>true</c> if requires grain gage; otherwise, <c>false</c>.
        ///   </value>
        bool RequiresGrainGage { get; }

        /// <summary>
        /// Gets the version of the plugin.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Called when this instance gets loaded.
        /// </summary>
        Task Load();
    }

    /// <summary>
    /// Defines what a device plugin must do.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IPlugin<out T> : IPlugin where T : class, IEnableable
    {
        /// <summary>
        /// Gets the plugin interface obtained from the creator.
        /// </summary>
        /// <value>
        /// The plugin interface.
        /// </value>
        new T PluginInterface { get; }
    }
}
