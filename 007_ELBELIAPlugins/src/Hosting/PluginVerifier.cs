/*
 * Checks a plugin's configuration before it is used. Each check throws its own exception on
 * failure and returns normally on success. VerifyFiles confirms that every data file the manifest
 * lists exists under the plugin root, for the plugin and for each dependency, and logs the missing
 * paths before throwing. VerifyLicense asks the licence manager when one is set and otherwise
 * reads the stored licence provision. VerifyManifest checks the entries needed for the plugin's
 * file type and that every declared dependency is loaded, and VerifyMelbevo compares the running
 * application version with the manifest minimum; the checks share only the logger and
 * LicenseManager, so no call order is required.
 */
using ELBELIA.Alta.Properties;
using JS.Common;
using JS.Common.IO;
using JS.Common.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.Plugins.Hosting
{
    public class PluginVerifier
    {
        /// <summary>
        /// Receives the missing-file report from CheckManifestDataFiles; it is set once by the
        /// constructor, which rejects null.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Set when the program loads through its licence manager; the licence files are then not read.
        /// </summary>
        public ELBELIA.Alta.Plugins.Licensing.IPluginLicenseManager LicenseManager { get; set; }

        public PluginVerifier(ILogger logger)
        {
            if (logger is null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            _logger = logger;
        }


        public void VerifyFiles(PluginConfiguration pluginConfiguration)
        {
            // If Dependencies is null, only the plugin's own files are checked. Each dependency's
            // files are resolved against the root the parent configuration gives for it, through
            // the parent's file system. The first plugin with missing files throws, so the
            // dependencies after it are not checked.
            this.CheckManifestDataFiles(pluginConfiguration.PluginManifest, pluginConfiguration.PluginRoot, pluginConfiguration.FileSystem);
            if (!(pluginConfiguration.Dependencies is null))
            {
                foreach (PluginConfiguration dependencyConfiguration in pluginConfiguration.Dependencies)
                {
                    this.CheckManifestDataFiles(dependencyConfiguration.PluginManifest, pluginConfiguration.GetDependencyRoot(dependencyConfiguration), pluginConfiguration.FileSystem);
                }
            }
        }


        public void VerifyLicense(PluginConfiguration configuration)
        {
            // Grain-gage plugins, and manifests whose DeveloperKey equals this literal, skip
            // licensing entirely and return without any check.
            if (configuration.PluginManifest.PluginType != PluginType.GrainGage && configuration.PluginManifest.DeveloperKey != "We Are Watching")
            {
                if (LicenseManager != null)
                {
                    // Blocks until the asynchronous check completes, and GetAwaiter().GetResult()
                    // rethrows its failure unwrapped rather than as an AggregateException.
                    // Returning here means the stored licence is never read.
                    LicenseManager.CheckLicenseValidity(configuration.PluginManifest).GetAwaiter().GetResult();
                    return;
                }

                // Without a licence manager, the stored provision must exist and be in the Valid
                // state. A missing provision is reported as NotLicensed, and any other state is
                // passed through in the exception.
                JS.Common.Licensing.LicenseProvision<PluginLicense> storedLicenseProvision = configuration.LicenseProvider.GetStoredLicenseProvision(false);
                if (storedLicenseProvision is null)
                {
                    throw new PluginNotLicensedException(JS.Common.Licensing.LicenseState.NotLicensed, Resource.PluginVerifier_VerifyLicense_There_is_no_available_license_);
                }
                if (storedLicenseProvision.LicenseState != JS.Common.Licensing.LicenseState.Valid)
                {
                    throw new PluginNotLicensedException(storedLicenseProvision.LicenseState, string.Format(Resource.PluginVerifier_VerifyLicense_The_license_is_not_active_for__0__, configuration.PluginManifest.DisplayName));
                }
            }
        }


        public void VerifyManifest(PluginConfiguration configuration)
        {
            // Dll plugins need a resolvable assembly path and a creator name, and Python plugins
            // need a script file name and a class name. Any other file type goes straight to the
            // dependency check.
            if (configuration.PluginManifest.PluginFileType == PluginFileType.Dll)
            {
                if (string.IsNullOrEmpty(configuration.GetAssemblyPath()))
                {
                    configuration.GetAssemblyPath();
                    throw new InvalidPluginManifestException(string.Format(Resource.PluginVerifier_VerifyManifest_Plugin_Manifest___0___Error__The_assembly_file_could_not_be_found_, configuration.PluginManifest.PluginName));
                }
                if (string.IsNullOrEmpty(configuration.PluginManifest.FullyQualifiedCreatorName))
                {
                    throw new InvalidPluginManifestException(string.Format(Resource.PluginVerifier_VerifyManifest_Plugin_Manifest___0___Error__The_fully_qualified_creator_name_cannot_be_null_, configuration.PluginManifest.PluginName));
                }
            }
            else if (configuration.PluginManifest.PluginFileType == PluginFileType.Python)
            {
                if (string.IsNullOrEmpty(configuration.PluginManifest.ScriptFileName))
                {
                    throw new InvalidPluginManifestException(string.Format(Resource.PluginVerifier_VerifyManifest_Plugin_Manifest___0___Error__The_script_file_name_cannot_be_null_, configuration.PluginManifest.PluginName));
                }
                if (string.IsNullOrEmpty(configuration.PluginManifest.ScriptClassName))
                {
                    throw new InvalidPluginManifestException(string.Format(Resource.PluginVerifier_VerifyManifest_Plugin_Manifest___0___Error__The_script_class_name_cannot_be_null_, configuration.PluginManifest.PluginName));
                }
            }
            // Runs only when both lists exist. A manifest dependency counts as missing when no
            // loaded configuration has a PluginId equal to its ComponentId. For example, manifest
            // dependencies A and B with only A loaded throws with just B in the array.
            if (!(configuration.Dependencies is null) && !(configuration.PluginManifest.Dependencies is null))
            {
                ComponentDependency[] missingDependencies = (from dependency in configuration.PluginManifest.Dependencies
                                               where configuration.Dependencies.FirstOrDefault((PluginConfiguration d) => d.PluginManifest.PluginId == dependency.ComponentId) is null
                                               select dependency).ToArray<ComponentDependency>();
                if (missingDependencies.Length != 0)
                {
                    throw new PluginMissingDependencyException(Resource.PluginVerifier_VerifyManifest_The_plugin_is_missing_some_files_and_needs_to_be_repaired_, missingDependencies);
                }
            }
        }


        public void VerifyMelbevo(PluginConfiguration configuration)
        {
            Version minumumMelbevoVersion = configuration.PluginManifest.MinumumMelbevoVersion;
            if (minumumMelbevoVersion.Major < 0 || minumumMelbevoVersion.Minor < 0 || minumumMelbevoVersion.Build < 0 || minumumMelbevoVersion.Revision < 0)
            {
                minumumMelbevoVersion = new Version((minumumMelbevoVersion.Major >= 0) ? minumumMelbevoVersion.Major : 0, (minumumMelbevoVersion.Minor >= 0) ? minumumMelbevoVersion.Minor : 0, (minumumMelbevoVersion.Build >= 0) ? minumumMelbevoVersion.Build : 0, (minumumMelbevoVersion.Revision >= 0) ? minumumMelbevoVersion.Revision : 0);
            }
            Version melbevoVersion = configuration.MelbevoVersion;
            if (melbevoVersion.Major < 0 || melbevoVersion.Minor < 0 || melbevoVersion.Build < 0 || melbevoVersion.Revision < 0)
            {
                melbevoVersion = new Version((melbevoVersion.Major >= 0) ? melbevoVersion.Major : 0, (melbevoVersion.Minor >= 0) ? melbevoVersion.Minor : 0, (melbevoVersion.Build >= 0) ? melbevoVersion.Build : 0, (melbevoVersion.Revision >= 0) ? melbevoVersion.Revision : 0);
            }
            // The exception message shows the manifest's original, unclamped minimum.
            if (melbevoVersion < minumumMelbevoVersion)
            {
                throw new PluginMelbevoVersionException(string.Format(Resource.PluginVerifier_VerifyMelbevo_The_plugin_requires_application_version__0__or_greater_, configuration.PluginManifest.MinumumMelbevoVersion));
            }
        }


        private void CheckManifestDataFiles(PluginManifest manifest, string pluginRoot, JS.Common.IO.FileSystem fileSystem)
        {
            // A manifest without data files, or a configuration without a root, is accepted with
            // nothing checked.
            if ((manifest.PluginDataFiles is null) || (string.IsNullOrEmpty(pluginRoot)))
                return;

            // Each listed name is taken relative to the plugin root, and only the combined paths
            // that do not exist are kept.
            List<string> missingFiles = manifest.PluginDataFiles.Select(file => fileSystem.Path.Combine(pluginRoot, file)).Where(path => !fileSystem.File.Exists(path)).ToList();

            if (missingFiles.Count > 0)
            {
                _logger.ErrorFormatted("Plugin {0} is missing files:", manifest.PluginName);
                foreach (string missingFile in missingFiles)
                {
                    _logger.Error(missingFile);
                }

                // The exception carries the manifest and the full list of missing combined paths;
                // the same paths have already been written to the log one by one.
                throw new PluginCorruptException(Resource.PluginVerifier_CheckManifestDataFiles_The_plugin_is_missing_files_in_the_plugin_directory_, manifest)
                {
                    MissingFiles = missingFiles
                };
            }
        }
    }
}
