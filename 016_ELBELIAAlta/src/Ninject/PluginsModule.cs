/*
 * Sets up plugin hosting: a configuration carrying the plugin paths and a host version read from
 * the executing assembly, a singleton plugin host, and the registry and service facades exposed
 * through that host. Load registers the built-in plugin and then resolves the device and key
 * listeners eagerly, keeping them in fields that Dispose(true) disposes and clears. The bindings
 * resolve FileSystem, IDeviceLoggerProvider and the license manager from the main module, so that
 * module must be loaded before Load runs here.
 */
using ELBELIA.Alta.Builtins;
using ELBELIA.Alta.Listeners;
using ELBELIA.Alta.Managers;
using ELBELIA.Alta.Setup;
using ELBELIA.Devices;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Listeners;
using ELBELIA.Plugins.Services;
using JS.Common.IO;
using Ninject;
using Ninject.Modules;
using Ninject.Syntax;
using System;
using System.Diagnostics;
using System.Reflection;
using JS.Common.Licensing;
using ELBELIA.Device.Services.Web;

namespace ELBELIA.Alta.Ninject
{
	public class PluginsModule : NinjectModule
	{
		private DeviceErrorListener _deviceErrorListener;
		private DeviceDisconnectListener _deviceDisconnectListener;
		private DeviceWarningListener _deviceWarningListener;
		private KeyListener _keyListener;

		public override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_deviceErrorListener != null)
				{
					_deviceErrorListener.Dispose();
					_deviceErrorListener = null;
				}
				if (_deviceDisconnectListener != null)
				{
					_deviceDisconnectListener.Dispose();
					_deviceDisconnectListener = null;
				}
				if (_deviceWarningListener != null)
				{
					_deviceWarningListener.Dispose();
					_deviceWarningListener = null;
				}
				if (_keyListener != null)
				{
					_keyListener.Dispose();
					_keyListener = null;
				}
			}
			base.Dispose(disposing);
		}

		public override void Load()
		{
			#region Plugin host services

			// One provider for the whole kernel, wrapping the kernel that resolved it.
			Bind<IApplicationServiceProvider>().ToMethod(c => new NinjectApplicationServiceProvider(c.Kernel)).InSingletonScope();

			Bind<PluginHostConfiguration>().ToMethod(c =>
			{
				var pluginHostConfiguration = new PluginHostConfiguration(
					c.Kernel.Get<FileSystem>(),
					c.Kernel.Get<IApplicationServiceProvider>(),
					c.Kernel.Get<IDeviceLoggerProvider>());

				pluginHostConfiguration.ConfigurePaths(Locations.MelbevoPluginDirectory, Locations.MelbevoPluginManifests, Locations.ConfigurationRoot);
                pluginHostConfiguration.ConfigureHostVersion(new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion));

                return (pluginHostConfiguration);
			}).InSingletonScope();

			// The single host combines the configuration singleton with the singleton license
			// manager.
			Bind<MelbevoPluginHost>().ToMethod(c => new MelbevoPluginHost(c.Kernel.Get<PluginHostConfiguration>(), c.Kernel.Get<MelbevoLicenseManager>(), new Log4NetLogger(nameof(MelbevoPluginHost)))).InSingletonScope();

			// Both bindings go through the singleton host, so the registry is always that host's
			// registry.
			Bind<IPluginHost>().ToMethod(c => c.Kernel.Get<MelbevoPluginHost>());
			Bind<IPluginRegistry>().ToMethod(c => c.Kernel.Get<MelbevoPluginHost>().Registry);

			// Facades are read from the host on each resolution.
			Bind<IPluginRegistryServiceFacade<ICollectionAware>>().ToMethod(c => c.Kernel.Get<IPluginHost>().CollectionAwareServices);
			Bind<IPluginRegistryServiceFacade<IKeyHandler>>().ToMethod(c => c.Kernel.Get<IPluginHost>().KeyHandlerServices);

			// The concrete listener and its interface resolve to the same instance.
			Bind<DeviceConnectionListener>().ToSelf().InSingletonScope();
			Bind<IDeviceConnectionListener>().ToMethod(c => c.Kernel.Get<DeviceConnectionListener>());
			Bind<DeviceErrorListener>().ToMethod(c => new DeviceErrorListener(c.Kernel.Get<IPluginHost>())).InSingletonScope();
			Bind<KeyListener>().ToSelf().InSingletonScope();

			// Must follow the host bindings above, because it resolves the configuration and the
			// registry.
			LoadBuiltInPlugins();
            #endregion

            #region Plugin facades
            Bind<IPluginRegistryServiceFacade<ISettingPanelProvider>>().ToMethod(c => c.Kernel.Get<IPluginHost>().SettingsProviderServices);
			Bind<IPluginRegistryServiceFacade<IHarvestSetup>>().ToMethod(c => c.Kernel.Get<IPluginHost>().HarvestSetupServices);

			#endregion

			#region Monitoring devices

			// Resolving here starts the listeners during module load instead of on first use.
			_deviceErrorListener = Kernel.Get<DeviceErrorListener>();
			_deviceDisconnectListener = Kernel.Get<DeviceDisconnectListener>();
			_deviceWarningListener = Kernel.Get<DeviceWarningListener>();
			_keyListener = Kernel.Get<KeyListener>();
			#endregion
		}

		/// <summary>
		/// Builds a configuration from the built-in manifest and names the plugin's logger after
		/// PluginName, falling back to PluginToken when the name is null. The plugin is loaded
		/// before it is registered with the host's registry.
		/// </summary>
		private void LoadBuiltInPlugins()
		{
			var configuration = Kernel.Get<PluginHostConfiguration>().BuildPluginConfiguration(BuiltInPluginCreator.BuiltinManifest);
			var plugin = new Plugin<IServicePlugin>(configuration, new BuiltInPluginCreator(), new Log4NetLogger(configuration.PluginManifest.PluginName ?? configuration.PluginManifest.PluginToken));
			plugin.Load();
			NoteTakingServicePluginCreator.EnsureManifestExists();
			Kernel.Get<IPluginRegistry>().RegisterPlugin(plugin);
		}
	}
}
