using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices;
using JS.Common.Logging;

namespace ELBELIA.Plugins.Hosting
{
    /// <summary>
    /// Provides a basic facade implementation for IPluginRegistryPluginFacade.
    /// </summary>
    /// <typeparam name="T">The interface to expose as a facade.</typeparam>
    public class PluginRegistryPluginFacade<T> : IDisposable, IPluginRegistryPluginFacade<T>, IPluginLoadNotifier where T : class, IEnableable
    {
        #region Fields
        /// <summary>
        /// Holds every plugin whose LoadStateChanged this facade has subscribed to, so Dispose can
        /// unsubscribe them all and AttachPlugin never subscribes twice.
        /// </summary>
        private readonly IList<IPlugin> _trackedPlugins;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Sets the registry to use.
        /// </summary>
        /// <param name="pluginRegistry">The registry to wire up to.</param>
        /// <param name="logger">The logger to use.</param>
        public PluginRegistryPluginFacade(IPluginRegistry pluginRegistry, ILogger logger)
        {
            if (pluginRegistry == null) throw new ArgumentNullException(nameof(pluginRegistry));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            _trackedPlugins = new List<IPlugin>();
            Registry        = pluginRegistry;
            Logger          = logger;
            // The handler is subscribed before existing plugins are attached, so a plugin added in
            // between is seen by one of the two paths. AttachPlugin drops the duplicate if it is
            // seen by both.
            Registry.PluginAdded += WhenAPluginIsAdded;
            AttachExistingPlugins();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The interfaces of all loaded plugins.
        /// </summary>
        public IList<T> Interfaces => Registry.GetPlugins<T>().Where(p => p.LoadState == PluginLoadState.Loaded).Select(p => p.PluginInterface).Where(pi => pi != null).ToList();

        /// <summary>
        /// Filters the whole list on each call; the result is a new snapshot list.
        /// </summary>
        public IList<IPlugin<T>> LoadedPlugins => Registry.GetPlugins<T>().Where(p => p.LoadState == PluginLoadState.Loaded).ToList();

        public ILogger         Logger { get; private set; }

        public IList<IPlugin<T>> Plugins => Registry.GetPlugins<T>().ToList();

        public IPluginRegistry Registry { get; private set; }

        #endregion Properties

        #region Events

        /// <summary>
        /// Identifies when a plugin is loaded.
        /// </summary>
        public event EventHandler<PluginLoadedEventArgs> PluginLoaded;

        #endregion Events

        #region Methods

        /// <summary>
        /// Releases resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Only managed event subscriptions are released, including the registry's PluginAdded
            // handler.
            if (!disposing)
            {
                return;
            }

            Registry.PluginAdded -= WhenAPluginIsAdded;

            foreach (var plugin in _trackedPlugins)
            {
                plugin.LoadStateChanged -= WhenPluginLoadStateChanges;
            }
        }

        /// <summary>
        /// Processes the new plugin.
        /// </summary>
        /// <param name="plugin">The plugin to process.</param>
        protected virtual void ProcessNewPlugin(IPlugin<T> plugin)
        {
        }

        /// <summary>
        /// Processes the plugin load.
        /// </summary>
        /// <param name="plugin">The plugin to process.</param>
        protected virtual void ProcessPluginLoad(IPlugin<T> plugin)
        {
            RaisePluginLoaded(new PluginLoadedEventArgs(plugin));
        }

        /// <summary>
        /// Raise the <see cref="PluginLoaded" /> event.
        /// </summary>
        /// <param name="args">The event data.</param>
        protected virtual void RaisePluginLoaded(PluginLoadedEventArgs args)
        {
            PluginLoaded?.Invoke(this, args);
        }

        private void AttachExistingPlugins()
        {
            foreach (var plugin in Registry.GetPlugins<T>())
            {
                AttachPlugin(plugin);
            }
        }

        private void AttachPlugin(IPlugin<T> plugin)
        {
            if (_trackedPlugins.Contains(plugin))
            {
                return;
            }

            // Called before the load-state handler is hooked up and before a load is reported, so
            // overrides see each plugin before any load notification for it.
            ProcessNewPlugin(plugin);

            plugin.LoadStateChanged += WhenPluginLoadStateChanges;
            _trackedPlugins.Add(plugin);

            // A plugin that is already loaded when attached will raise no state change, so its
            // load is reported here straight away.
            if (plugin.LoadState == PluginLoadState.Loaded)
            {
                ProcessPluginLoad(plugin);
            }
        }

        /// <summary>
        /// Wires up any added plugin.
        /// </summary>
        private void WhenAPluginIsAdded(object sender, PluginRegistrationEventArgs e)
        {
            // Only plugins registered for exactly T are taken; plugins for derived or related
            // interfaces are ignored.
            if (e.PluginObject.PluginInterfaceType != typeof(T))
            {
                return;
            }

            var plugin = e.PluginObject as IPlugin<T>;
            if (plugin == null)
            {
                return;
            }

            AttachPlugin(plugin);
        }

        private void WhenPluginLoadStateChanges(object sender, EventArgs e)
        {
            var plugin = sender as IPlugin;

            if (plugin == null)
            {
                return;
            }

            if (plugin.PluginInterfaceType != typeof(T))
            {
                return;
            }

            var typedPlugin = sender as IPlugin<T>;

            // Only a change into Loaded is reported. A plugin that reloads raises PluginLoaded
            // each time it reaches Loaded.
            if (typedPlugin == null || typedPlugin.LoadState != PluginLoadState.Loaded)
            {
                return;
            }

            ProcessPluginLoad(typedPlugin);
        }

        #endregion Methods
    }
}
