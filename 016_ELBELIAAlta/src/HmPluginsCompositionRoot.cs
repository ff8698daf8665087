/*
 * Registers the plugin host configuration and the plugin framework services the program resolves.
 * The configuration is built on first resolve from a new file system wrapper, the application
 * service provider and the device logger provider, then given its plugin, manifest and
 * configuration paths and the host version. The plugin collections and both listeners are taken
 * from IPluginHost, which must be resolvable from the container when they are first resolved.
 */
using System.Diagnostics;
using System.Reflection;
using ELBELIA.Devices;
using ELBELIA.Plugins;
using ELBELIA.Plugins.Hosting;
using ELBELIA.Plugins.Listeners;
using ELBELIA.Plugins.Managers;
using JS.Common.IO;
using Microsoft.Extensions.DependencyInjection;

namespace ELBELIA.Alta
{
    /// <summary>
    /// Registers the plugin framework's services that the program resolves.
    /// </summary>
    public static class HmPluginsCompositionRoot
    {
        public static void Compose(IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<IDeviceLoggerProvider, SerilogLoggerProvider>();
            serviceCollection.AddSingleton(s =>
            {
                // As a singleton factory this runs once, so both providers are resolved at that
                // first call.
                var pluginHostConfiguration = new PluginHostConfiguration(
                    new FileSystem(new FileEx(), new DirectoryEx(), new PathEx()),
                    s.GetRequiredService<IApplicationServiceProvider>(),
                    s.GetRequiredService<IDeviceLoggerProvider>());

                pluginHostConfiguration.ConfigurePaths(Locations.MelbevoPluginDirectory, Locations.MelbevoPluginManifests, Locations.ConfigurationRoot);
                // The host version is the file version of the executing assembly; a null
                // FileVersion would make the Version constructor throw.
                pluginHostConfiguration.ConfigureHostVersion(new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion!));
                return pluginHostConfiguration;
            });

            // Each of these is a singleton of the property's declared type, read from the plugin
            // host once on its first resolve.
            serviceCollection.AddSingleton(s => s.GetRequiredService<IPluginHost>().ObservationWedgePlugins);
            serviceCollection.AddSingleton(s => s.GetRequiredService<IPluginHost>().MapDataConsumerServices);
            serviceCollection.AddSingleton(s => s.GetRequiredService<IPluginHost>().DiagnosticsProviderServices);
            // The collection-aware services follow the active map through the older storage interface.
            serviceCollection.AddSingleton<ELBELIA.Alta.Storage.IStorageManager, ELBELIA.Alta.Storage.MapProjectStorageManager>();
            serviceCollection.AddSingleton<CollectionAwareServiceManager>();
            serviceCollection.AddSingleton<MapDataConsumerManager>();
            serviceCollection.AddSingleton(s => new DeviceErrorListener(s.GetRequiredService<IPluginHost>()));
            serviceCollection.AddSingleton(s => new DeviceWarningListener(s.GetRequiredService<IPluginHost>()));
        }
    }
}
