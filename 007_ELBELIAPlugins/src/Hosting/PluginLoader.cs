/*
 * Finds plugin manifests, turns them into configurations with linked dependencies, and loads them
 * into the plugin registry in dependency order. The constructor reads each manifest, resolves its
 * declared dependencies against the other configurations by plugin id, and gives every
 * configuration a logger, paths and a license provider. LoadPlugins(Platform) skips plugins that
 * are already registered and sets Python plugins aside. It then loads the rest in repeated passes,
 * so a plugin only loads once its dependencies are loaded. Python plugins load last, one at a
 * time. Each load wraps the configuration in a typed Plugin, calls Load and registers the result.
 * Shared components only satisfy dependencies and are never created.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ELBELIA.Alta.Properties;
using ELBELIA.Devices;
using Newtonsoft.Json;
using JS.Common;
using JS.Common.Licensing;
using JS.Common.Logging;
using JS.Common.Web;
using Platform = DorneBex.Licensing.Platform;
using ELBELIA.Alta.Plugins.Licensing;
using Mvvm.Overlay.Notification;

namespace ELBELIA.Plugins.Hosting
{
    public class PluginLoader
    {
        #region Constructors

        /// <summary>
        /// All discovery work happens here, so an unreadable or malformed manifest makes
        /// construction fail. A null configuration, logger or registry throws, and so does an empty
        /// ManifestRoot.
        /// </summary>
        public PluginLoader(PluginHostConfiguration pluginHostConfiguration, ILogger logger, IPluginRegistry registry)
        {
            if (pluginHostConfiguration == null)
            {
                throw new ArgumentNullException(nameof(pluginHostConfiguration));
            }

            if (string.IsNullOrEmpty(pluginHostConfiguration.ManifestRoot))
            {
                throw new ArgumentException(Resource.PluginLoader_PluginLoader_The_host_configuration_manifest_root_cannot_be_null_or_empty_);
            }

            _pluginHostConfiguration = pluginHostConfiguration;
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            _registry = registry ?? throw new ArgumentNullException(nameof(registry));

            // The pattern "*{0}" formatted with ".json" becomes "*.json", so every JSON file in
            // ManifestRoot is read as a manifest.
            var manifests = _pluginHostConfiguration.FileSystem.Directory
                                                    .GetFiles(_pluginHostConfiguration.ManifestRoot, string.Format(CultureInfo.InvariantCulture, ManifestSearchString, ManifestExtension))
                                                    .Select(mf => PluginManifest.FromJson(_pluginHostConfiguration.FileSystem.File.ReadAllText(mf)))
                                                    .ToList();

            _pluginConfigurations = manifests.Select(m => _pluginHostConfiguration.BuildPluginConfiguration(m)).ToList();

            foreach (var plugin in _pluginConfigurations)
            {
                if (plugin.PluginManifest.Dependencies != null)
                {
                    foreach (var dependency in plugin.PluginManifest.Dependencies)
                    {
                        var tmpDependency = dependency;
                        // Dependencies are matched by PluginId against ComponentId, and the first
                        // match wins. A dependency with no matching manifest is dropped, so it
                        // never blocks loading.
                        var foundPluginConfiguration = _pluginConfigurations.FirstOrDefault(m => m.PluginManifest.PluginId == tmpDependency.ComponentId);
                        if (foundPluginConfiguration != null)
                        {
                            plugin.AddDependency(foundPluginConfiguration);
                        }
                    }
                }

                plugin.SetLogger(_pluginHostConfiguration.LoggerProvider);
                plugin.SetPaths(_pluginHostConfiguration.PluginsRoot, _pluginHostConfiguration.ManifestRoot, _pluginHostConfiguration.ConfigurationRoot);
                // The license file is looked up under the configuration's HostManifestRoot, which
                // SetPaths on the line above has just set.
                plugin.LicenseProvider = GetLicenseProvider(plugin.PluginManifest, plugin.HostManifestRoot);
            }

            _pluginVerifier = new PluginVerifier(_logger);
            _assemblyLoader = new PluginAssemblyLoader(_logger);
        }

        #endregion Constructors

        #region Fields

        private const string ManifestSearchString = "*{0}";
        private const string ManifestExtension = ".json";
        private const string LicenseExtension = ".lic";
        private readonly PluginAssemblyLoader _assemblyLoader;
        private readonly ILogger                  _logger;
        private readonly List<PluginConfiguration> _pluginConfigurations;
        private readonly PluginHostConfiguration   _pluginHostConfiguration;
        private readonly PluginVerifier            _pluginVerifier;
        private readonly IPluginRegistry           _registry;
        #endregion Fields

        #region Properties

        /// <summary>
        /// This is a live read-only view, so it shows the reordering done by LoadPlugins(Platform).
        /// </summary>
        public ReadOnlyCollection<PluginConfiguration> Configurations => _pluginConfigurations.AsReadOnly();

        #endregion Properties

        #region Methods

        /// <summary>
        /// Returns true when the dependency is a Python plugin, a registered plugin that has
        /// reached Loaded, or a known shared component. A null installed list always
        /// counts as missing.
        /// </summary>
        private bool EnsureDependencyInstalled(PluginConfiguration dependency, IEnumerable<IPlugin> installedPlugins, IEnumerable<PluginConfiguration> sharedPlugins, IEnumerable<PluginConfiguration> pythonPluginConfigurations)
        {
            if (installedPlugins == null)
            {
                return false;
            }

            // Python plugins count as satisfied even though they load only after every non-Python
            // pass has finished.
            if (pythonPluginConfigurations.Any(plugin => plugin.PluginManifest.PluginId == dependency.PluginManifest.PluginId))
            {
                return true;
            }

            // Only the Loaded state counts. A dependency that is registered but failed to load
            // stays unmet.
            if (installedPlugins.Any(plugin => plugin.LoadState == PluginLoadState.Loaded && plugin.Manifest.PluginId == dependency.PluginManifest.PluginId))
            {
                return true;
            }

            return sharedPlugins.Any(sharedPluginConfig => sharedPluginConfig.PluginManifest.PluginId == dependency.PluginManifest.PluginId);
        }

        /// <summary>
        /// Runs one loading pass and calls itself on the plugins it had to defer. Each recursive
        /// call gets a strictly shorter list, so the recursion ends.
        /// </summary>
        private void LoadPlugins(List<PluginConfiguration> pluginConfigurations, Platform platform, List<PluginConfiguration> pythonPluginConfigurations)
        {
            if (pluginConfigurations == null || pluginConfigurations.Count == 0)
            {
                return;
            }

            // If the registry is not a PluginRegistry, dependency checks are skipped and every
            // eligible plugin loads in this single pass.
            var pluginRegistry = _registry as PluginRegistry;

            // Shared pcs don't have plugin objects that get created. They exist to satisfy dependencies.
            // We need a way to differentiate between a registered plugin object and a shared pc that
            // can satisfy a dependency because we want to add it in.
            var sharedPlugins = _pluginConfigurations.Where(plugin => plugin.PluginManifest.PluginType == PluginType.SharedComponent);

            var priorityLoadPlugins = new List<Func<Task>>();
            var deferredPlugins = new List<PluginConfiguration>();

            foreach (var configuration in pluginConfigurations)
            {
                // Both platforms are compared as enum values. A plugin that needs a higher
                // platform is skipped outright, not deferred, so later passes never see it.
                if ((Platform)configuration.PluginManifest.MelbevoPlatform > platform)
                {
                    _logger.InfoFormatted("Skipped load plugin '{0}'; Required Platform '{1}' higher than current platform '{2}'.",
                                          configuration.PluginManifest.PluginName, configuration.PluginManifest.MelbevoPlatform, platform);

                }
                else if (configuration.PluginManifest.Disabled)
                {
                    _logger.InfoFormatted("Skipping load of plugin {0} because it is not enabled", configuration.PluginManifest.PluginName);
                }
                else
                {
                    if (configuration.Dependencies != null && configuration.Dependencies.Count > 0 && pluginRegistry != null)
                    {
                        // See if we can load this plugin yet; the registry may not have any dependencies yet
                        if (configuration.Dependencies.Any(dependency => !EnsureDependencyInstalled(dependency, pluginRegistry.RegisteredPlugins.ToList(), sharedPlugins, pythonPluginConfigurations)))
                        {
                            deferredPlugins.Add(configuration);
                            _logger.Debug(configuration.PluginManifest.PluginName + " requires dependencies that have not yet been loaded");
                            continue;
                        }
                    }

                    // Only a delegate is queued, so loads start later one after another. The null
                    // that LoadPlugin returns for shared or disabled plugins becomes a completed
                    // task.
                    priorityLoadPlugins.Add(() => LoadPlugin(configuration) ?? Task.CompletedTask);
                }
            }

            // If we had no plugins that were free of dependencies, try to load them all
            if (deferredPlugins.Count == pluginConfigurations.Count)
            {
                foreach (var configuration in pluginConfigurations)
                {
                    priorityLoadPlugins.Add(() => LoadPlugin(configuration) ?? Task.CompletedTask);
                }
            }

            foreach (var task in priorityLoadPlugins)
            {
                // Loads run strictly one after another. An exception from CreatePlugin comes out
                // of Wait as an AggregateException and ends the remaining loads.
                task.Invoke().Wait();
            }

            // For example, take the chain C→B→A. The first pass loads A and defers B and C. The
            // second loads B and defers C. The third loads C.
            if (deferredPlugins.Count > 0 && deferredPlugins.Count != pluginConfigurations.Count)
            {
                _logger.Debug($"Loading {deferredPlugins.Count} plugins that required dependencies to be loaded first");
                LoadPlugins(deferredPlugins, platform, pythonPluginConfigurations);
            }
        }

        /// <summary>
        /// The program's form: loads for the licence manager's current platform, and the licence
        /// manager decides whether each plugin is licensed.
        /// </summary>
        public Task LoadPlugins(IPluginLicenseManager licenseManager)
        {
            if (licenseManager == null) throw new ArgumentNullException(nameof(licenseManager));
            // The verifier must have the license manager before any plugin is created, which is
            // why it is set before the background task starts.
            _pluginVerifier.LicenseManager = licenseManager;
            return Task.Run(() => LoadPlugins(licenseManager.CurrentPlatform));
        }

        public MelbevoPlatform CurrentPlatform { get; set; }
        private Task LoadPlugin(PluginConfiguration configuration)
        {
            // A null result means there is nothing to wait for. Both callers handle that.
            if (configuration.PluginManifest.PluginType == PluginType.SharedComponent)
            {
                return null;
            }

            if (configuration.PluginManifest.Disabled)
            {
                _logger.InfoFormatted("Skipping load of plugin {0} because it is not enabled", configuration.PluginManifest.PluginName);
                return null;
            }

            return Task.Run(() => CreatePlugin(configuration));
        }

        public void LoadPlugins(Platform platform)
        {
            var start = DateTime.Now;

            // Sorting in place on the shared list puts plugins with fewer dependencies first in
            // every pass. Plugins with equal counts may end up in any order.
            _pluginConfigurations.Sort((p1, p2) => p1.Dependencies.Count.CompareTo(p2.Dependencies.Count));

            var pluginConfigurations = _pluginConfigurations.ToList();

            // Configurations already in the registry are compared with Equals and removed. A
            // repeated call therefore only loads plugins that are not yet registered.
            if (_registry.RegisteredPlugins.Count > 0)
            {
                foreach (var pluginConfig in pluginConfigurations.ToList())
                {
                    if (_registry.RegisteredPlugins.Where(registeredPlugin => registeredPlugin.Configuration.Equals(pluginConfig)).Any())
                    {
                        pluginConfigurations.Remove(pluginConfig);
                    }
                }
            }

            // Python configurations are held back so they load after everything else. Until then
            // they stand in as satisfied dependencies.
            var pythonPluginConfigurations = pluginConfigurations.Where(plugin => plugin.PluginManifest.PluginFileType == PluginFileType.Python).ToList();

            foreach (var pluginConfiguration in pythonPluginConfigurations)
            {
                pluginConfigurations.Remove(pluginConfiguration);
            }

            LoadPlugins(pluginConfigurations, platform, pythonPluginConfigurations);

            foreach (var pythonConfiguration in pythonPluginConfigurations)
            {
                // Python plugins bypass the pass loop, so the platform check is repeated here.
                // Disabled ones are filtered out inside LoadPlugin.
                if ((Platform)pythonConfiguration.PluginManifest.MelbevoPlatform > platform)
                {
                    continue;
                }

                var task = LoadPlugin(pythonConfiguration);

                // Each Python plugin gets up to 15000 ms. On a timeout a warning toast names it,
                // using DisplayName or else PluginName, and loading moves on while that task keeps
                // running. A faulted task makes Wait throw.
                if (task is { } && !task.Wait(15000))
                {
                    ToastNotification.SendWarning(
                        string.Format(Resource.PluginLoader_LoadPlugins__0__did_not_load_in_the_expected_time,
                                      pythonConfiguration.PluginManifest.DisplayName ?? pythonConfiguration.PluginManifest.PluginName), Resource.Plugin_Load_Failed);
                }
            }

            var timeElapsed = DateTime.Now - start;

            // The count is every known configuration, including ones skipped or already
            // registered.
            _logger.InfoFormatted("Time to try to load {0} plugins: {1} ms", _pluginConfigurations.Count, timeElapsed.TotalMilliseconds);
        }

        private void CreatePlugin(PluginConfiguration configuration)
        {
            _logger.Info(string.Format("Loading plugin {0} {1}", configuration.PluginManifest.PluginName, configuration.PluginManifest.PluginVersion));

            // Each plugin gets its own creator wrapper, but all of them share this loader's
            // verifier and assembly loader.
            var creator = new PluginCreatorWrapper(_pluginVerifier, _assemblyLoader, _logger);

            // Registration always follows Load. If the plugin is already Loaded, the registry
            // registers its services at once; otherwise it waits for the load-state change.
            // PlotCollector and GrainGage share the IPlotCollector interface. Any other type,
            // SharedComponent included, reaches the default case, but LoadPlugin filters shared
            // components out first.
            switch (configuration.PluginManifest.PluginType)
            {
                case PluginType.GrainGageAttachment:
                {
                    var plugin = new Plugin<IPlotCollectorAttachment>(configuration, creator, _logger);
                    plugin.Load();
                    _registry.RegisterPlugin(plugin);
                }

                    break;
                case PluginType.StandAloneDevice:
                {
                    var plugin = new Plugin<IDevice>(configuration, creator, _logger);
                    plugin.Load();
                    _registry.RegisterPlugin(plugin);
                }

                    break;
                case PluginType.PlotCollector:
                case PluginType.GrainGage:
                {
                    var plugin = new Plugin<IPlotCollector>(configuration, creator, _logger);
                    plugin.Load();
                    _registry.RegisterPlugin(plugin);
                }

                    break;
                case PluginType.ObservationWedge:
                {
                    var plugin = new Plugin<IObservationWedge>(configuration, creator, _logger);
                    plugin.Load();
                    _registry.RegisterPlugin(plugin);
                }

                    break;
                case PluginType.Service:
                {
                    var plugin = new Plugin<IServicePlugin>(configuration, creator, _logger);
                    plugin.Load();
                    _registry.RegisterPlugin(plugin);
                }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        internal static LicenseProvider<PluginLicense> GetLicenseProvider(PluginManifest manifest, string manifestRoot)
        {
            // The license path is the manifest root joined with the plugin token plus ".lic". For
            // example, the token "abc" gives "abc.lic" in that folder.
            var localLicenseProvider = new LocalLicenseProvider<PluginLicense>(Path.Combine(manifestRoot, manifest.PluginToken + LicenseExtension),
                                                                               new LicenseServer(new HttpServer()),
                                                                               new UniqueIdRegistrationProvider(manifest.PluginToken, null),
                                                                               (Platform)manifest.MelbevoPlatform);
            return localLicenseProvider;
        }
        #endregion Methods
    }
}
