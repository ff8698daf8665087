/*
 * Holds a plugin's manifest together with the paths, dependencies, logger and license provider the
 * host sets for it, and finds the plugin's assembly or script on disk. SetPaths must run before
 * GetAssemblyPath, which throws until a plugins directory is set. SetPaths works out the plugin
 * root, the configuration root, the resource folders and the install root of each dependency. A
 * dependency added after SetPaths gets its root at once; one added before gets it when SetPaths
 * runs. Two configurations are equal when their manifests are equal.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ELBELIA.Alta;
using ELBELIA.Alta.Properties;
using ELBELIA.Devices;
using JS.Common.IO;
using JS.Common.Licensing;

namespace ELBELIA.Plugins
{
    public class PluginConfiguration
    {
        private const string ResourcesFolderName = "Resources";
        /// <summary>
        /// Owned here; Dependencies hands out copies, so AddDependency is the only way to add to
        /// it.
        /// </summary>
        private readonly List<PluginConfiguration> _dependencies;
        /// <summary>
        /// Maps each dependency's plugin id to its full install folder, and is filled only once a
        /// plugins directory is known.
        /// </summary>
        private readonly Dictionary<Guid, string> _dependencyRoots;
        /// <summary>
        /// Caches the last successful lookup, which is reused only while that file still exists.
        /// </summary>
        private string _foundAssemblyPath;
        private string _pluginsDirectoryPath;

        protected bool Equals(PluginConfiguration other)
        {
            return Equals(PluginManifest, other.PluginManifest);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The runtime types must match exactly, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((PluginConfiguration) obj);
        }

        public override int GetHashCode()
        {
            return PluginManifest == null ? 0 : PluginManifest.GetHashCode();
        }

        public PluginConfiguration(PluginManifest pluginManifest, FileSystem fileSystem, Version melbevoVersion, IApplicationServiceProvider applicationServiceProvider)
        {
            FileSystem = fileSystem;
            MelbevoVersion = melbevoVersion;
            ApplicationServiceProvider = applicationServiceProvider;
            PluginManifest = pluginManifest;
            _dependencyRoots = new Dictionary<Guid, string>();
            _dependencies = new List<PluginConfiguration>();
            ResourceRoots = new List<string>();
        }

        public IApplicationServiceProvider ApplicationServiceProvider { get; private set; }

        public string ConfigurationRoot { get; private set; }

        public IList<PluginConfiguration> Dependencies
        {
            get { return new List<PluginConfiguration>(_dependencies); }
        }
        
        public FileSystem FileSystem { get; private set; }

        public string HostManifestRoot { get; private set; }

        public string HostPluginRoot { get; private set; }

        public LicenseProvider<PluginLicense> LicenseProvider { get; set; }        

        public IDeviceLogger Logger { get; private set; }

        public Version MelbevoVersion { get; private set; }

        public PluginManifest PluginManifest { get; private set; }

        public string PluginRoot { get; private set; }

        public IList<string> ResourceRoots { get; private set; }
        
        public void AddDependency(PluginConfiguration dependency)
        {
            _dependencies.Add(dependency);

            // Before SetPaths there is no directory to resolve against, so the root is filled in
            // later by SetPaths.
            if (!string.IsNullOrEmpty(_pluginsDirectoryPath))
            {
                UpdateDependencyRoot(dependency.PluginManifest, GetRoot(dependency.PluginManifest));
            }
        }
        
        public string GetAssemblyPath()
        {
            if (string.IsNullOrEmpty(_pluginsDirectoryPath))
                throw new InvalidOperationException(Resource.PluginConfiguration_GetAssemblyPath_A_plugin_root_has_not_been_configured_);

            if (!string.IsNullOrEmpty(_foundAssemblyPath) && FileSystem.File.Exists(_foundAssemblyPath))
            {
                return _foundAssemblyPath;
            }

            // A Dll plugin looks for its assembly name; every other file type looks for the script
            // file name.
            var targetFileName = (PluginManifest.PluginFileType == PluginFileType.Dll) ? PluginManifest.PluginAssemblyName : PluginManifest.ScriptFileName;

            //look inside plugin first
            var possibleMatches = FileSystem.Directory.GetFiles(PluginRoot, targetFileName, true);
            // The first match is cached and returned, and later calls skip the search while that
            // file exists.
            if (possibleMatches.Length > 0)
            {
                _foundAssemblyPath = possibleMatches[0];
                return _foundAssemblyPath;
            }

            //then try dependencies
            foreach (var dependency in Dependencies)
            {
                // Dependencies are searched for the same file name as the plugin's own folder.
                possibleMatches = FileSystem.Directory.GetFiles(GetDependencyRoot(dependency), targetFileName, true);
                // Dependencies are tried in the order they were added, and the first one with a
                // match wins.
                if (possibleMatches.Length > 0)
                {
                    _foundAssemblyPath = possibleMatches[0];
                    return _foundAssemblyPath;
                }
            }
            // A file found nowhere gives an empty string rather than an exception, and nothing is
            // cached.
            return string.Empty;
        }

        public string GetDependencyRoot(PluginConfiguration dependencyManifest)
        {
            string dependencyRoot;
            // A dependency whose root was never recorded, for example one looked up before
            // SetPaths, gives an empty string.
            return (_dependencyRoots.TryGetValue(dependencyManifest.PluginManifest.PluginId, out dependencyRoot)) ? dependencyRoot : string.Empty;
        }

        public void SetLogger(IDeviceLoggerProvider provider)
        {
            // Logger stays null until this is called; the logger is named after the manifest's
            // PluginName.
            Logger = provider.GetDeviceLogger(PluginManifest.PluginName);
        }

        public void SetPaths(string pluginsDirectoryPath, string manifestPath, string configurationRoot)
        {
            _pluginsDirectoryPath = pluginsDirectoryPath;
            // Roots are full paths, made from the plugins directory and the manifest's
            // RelativeInstallPath, e.g. C:\Plugins and NoteTaking give C:\Plugins\NoteTaking.
            PluginRoot = GetRoot(PluginManifest);
            ConfigurationRoot = Path.Combine(configurationRoot, PluginManifest.PluginName);
            HostPluginRoot = pluginsDirectoryPath;
            HostManifestRoot = manifestPath;
            // Both collections are rebuilt from scratch, so calling SetPaths again with another
            // directory leaves no stale entries. The plugin's own Resources folder comes first,
            // then each dependency's.
            ResourceRoots.Clear();
            ResourceRoots.Add(Path.Combine(PluginRoot, ResourcesFolderName));
            _dependencyRoots.Clear();
            foreach (var dependency in Dependencies)
            {
                var dependencyRoot = GetRoot(dependency.PluginManifest);
                ResourceRoots.Add(Path.Combine(dependencyRoot, ResourcesFolderName));
                UpdateDependencyRoot(dependency.PluginManifest, dependencyRoot);
            }
        }
        
        private string GetRoot(PluginManifest manifest)
        {        
            var folderPath = FileSystem.Path.Combine(_pluginsDirectoryPath, manifest.RelativeInstallPath);
            folderPath = FileSystem.Path.GetFullPath(folderPath);

            return folderPath;
        }

        /// <summary>
        /// Replaces an existing entry, so a dependency resolved again after a path change still has
        /// a single root.
        /// </summary>
        private void UpdateDependencyRoot(PluginManifest manifest, string dependencyRoot)
        {
            if (_dependencyRoots.ContainsKey(manifest.PluginId))
            {
                _dependencyRoots[manifest.PluginId] = dependencyRoot;
            }
            else
            {
                _dependencyRoots.Add(manifest.PluginId, dependencyRoot);                
            }
        }
    }
}
