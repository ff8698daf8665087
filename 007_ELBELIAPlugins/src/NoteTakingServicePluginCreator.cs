/*
 * Creates the built-in note-taking service plugin and allows creation only with a license.
 * CreatePlugin first makes sure the plugin's manifest file exists on disk. It then reuses or
 * builds a single NoteTakingServicePlugin and returns it only when the configuration's license
 * provider yields an Active stored license. DestroyPlugin drops the cached instance, so the next
 * CreatePlugin builds a new one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using ELBELIA.Alta.Properties;
using ELBELIA.Devices;
using ELBELIA.Plugins.Services;
using JS.Common.Licensing;
using License = JS.Common.Licensing.License;

namespace ELBELIA.Plugins
{
    public class NoteTakingServicePluginCreator : IPluginCreator
    {

        /// <summary>
        /// Each read builds a new manifest and reads the file version of the executing assembly, so
        /// PluginVersion follows the built assembly. The getter throws if that version text is
        /// missing or cannot be parsed.
        /// </summary>
        public static PluginManifest BuiltinManifest => new PluginManifest
                                                 {
                                                     DisplayName = "Note Taking",
                                                     PluginName = "NoteTaking",
                                                     PluginToken = "MPNT",
                                                     PluginType = PluginType.Service,
                                                     PluginFileType = PluginFileType.BuiltIn,
                                                     FullyQualifiedCreatorName = typeof (NoteTakingServicePluginCreator).FullName,
                                                     MelbevoPlatform = MelbevoPlatform.MelbevoNoteTaking,
                                                     RelativeInstallPath = "NoteTaking",
                                                     PluginId = new Guid("B82619C5-9649-4710-9925-2C58690C7455"),
                                                     MinumumMelbevoVersion = new Version(3, 0),
                                                     PluginVersion =
                                                         new Version(
                                                             FileVersionInfo.GetVersionInfo(
                                                                 Assembly.GetExecutingAssembly().Location).FileVersion)
                                                 };

        private IServicePlugin _servicePlugin;
        #region Implementation of IPluginCreator

        public IEnableable CreatePlugin(PluginConfiguration configuration)
        {
            // Runs before the license check, so the manifest file is written even when creation
            // then fails.
            EnsureManifestExists();
            // The instance is built before the license is checked, so it stays cached after a
            // license failure and is returned once a valid license is present.
            if (_servicePlugin == null)
            {
                _servicePlugin = new NoteTakingServicePlugin();
            }

            if (configuration.LicenseProvider != null)
            {
                // A null provision counts as unlicensed; a state other than Active is passed on in
                // the exception.
                var license = configuration.LicenseProvider.GetStoredLicenseProvision(false);
                if (license == null)
                {
                    throw new PluginNotLicensedException(LicenseState.Unlicensed,
                                                         Resource.PluginVerifier_VerifyLicense_There_is_no_available_license_);
                }

                if (license.LicenseState != LicenseState.Active)
                {
                    throw new PluginNotLicensedException(license.LicenseState, Resource.NoteTakingServicePluginCreator_CreatePlugin_The_license_is_not_active_);
                }
            }
            else
            {
                // Having no license provider is treated the same as having no license.
                throw new PluginNotLicensedException(LicenseState.Unlicensed,
                                                         Resource.PluginVerifier_VerifyLicense_There_is_no_available_license_);
            }

            return _servicePlugin;
        }

        public static void EnsureManifestExists()
        {
            // The path is the manifests folder plus the token, e.g. MPNT.json.
            var manifestPath = Path.Combine(Alta.Locations.MelbevoPluginManifests, BuiltinManifest.PluginToken + ".json");

            // An existing file is left as it is, so edits to it are kept and later changes to the
            // built-in manifest are not written over it.
            if (!File.Exists(manifestPath))
            {
                BuiltinManifest.Save(manifestPath);
            }
        }

        public void DestroyPlugin()
        {
            _servicePlugin = null;
        }

        public void RegisterServices(IPluginServiceRegistrar serviceRegistrar)
        {
            
        }

        public IReadOnlyDictionary<string, object> ConfigurationData => null;

        #endregion
    }
}
