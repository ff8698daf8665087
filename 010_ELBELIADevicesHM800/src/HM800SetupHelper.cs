using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.Scripting;
using ELBELIA.Devices.VCG;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// The HM800SetupHelper is a support class for the HM800 device handler.
    /// </summary>
    public class HM800SetupHelper
    {
        #region Fields

        private readonly IDeviceLogger _logger;

        private readonly ScriptHelper _scriptHelper;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="HM800SetupHelper"/> class.
        /// </summary>
        /// <param name="logger">Device logger.</param>
        public HM800SetupHelper(IDeviceLogger logger)
        {
            // A null logger throws before the script helper is built, so an instance never exists
            // without a logger.
            _logger = logger;

            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }

            // In this class the script helper is used only to copy default files into the current
            // folders, and it logs through the same logger.
            _scriptHelper = new ScriptHelper(new ScriptFilesValidator((List<ScriptFileInfo>)null), _logger);
        }
        #endregion

        #region Moisture Curves
        /// <summary>
        /// Copies missing files from the defaults path to the moisture curves path. 
        ///
        /// This is required so in the application code the moisture curves files can be accessed with an hard coded file name 
        /// making it possible to maintain compatible with old code.
        /// </summary>
        /// <param name="moistureCurvesPath">Path where the moisture curves files are stored.</param>
        /// <param name="defaultsPath">Path were the default files are stored.</param>
        /// <remarks>This work around will only work for moisture curves, it wont work for other file types.</remarks>
        public void ValidateDefaultMoistureCurves(string moistureCurvesPath, string defaultsPath)
        {
            // Both folders are created when missing, so GetFiles below does not throw for a
            // missing folder. An empty defaults folder simply copies nothing.
            if (!Directory.Exists(moistureCurvesPath))
            {
                Directory.CreateDirectory(moistureCurvesPath);
            }

            if (!Directory.Exists(defaultsPath))
            {
                Directory.CreateDirectory(defaultsPath);
            }

            // Only .xml files directly in the defaults folder are taken; subfolders are not
            // searched.
            string[] defaultCurves = Directory.GetFiles(defaultsPath, "*.xml");

            for (int i = 0; i < defaultCurves.Length; i++)
            {
                string defaultFile = defaultCurves[i];
                if (defaultFile != null)
                {
                    string settingsFileName = Path.GetFileName(defaultFile);
                    string deviceSettingsFile = Path.Combine(moistureCurvesPath, settingsFileName);

                    // An existing curve file is never overwritten, so edited curves survive. Only
                    // file names missing from the curves folder are filled in.
                    if (!File.Exists(deviceSettingsFile))
                    {
                        File.Copy(defaultFile, deviceSettingsFile);
                        if (File.Exists(deviceSettingsFile))
                        {
                            FileInfo fi = new FileInfo(deviceSettingsFile);
                            // File.Copy carries over the default file's attributes, so a read-only
                            // default would give a read-only curve. Clearing the flag keeps the
                            // copied curve writable.
                            fi.Attributes &= ~FileAttributes.ReadOnly;
                        }
                    }
                }
            }
        }
        #endregion

        #region Settings
        /// <summary>
        /// Loads the HM800 device options.
        /// </summary>
        /// <param name="settingsFileName">File name where the settings are stored.</param>
        /// <param name="settingsPath">Path where the settings will be stored.</param>
        /// <param name="defaultsPath">Path where the default values are stored.</param>
        /// <param name="device">Device object where the settings are to be applied.</param>
        /// <exception cref="MissingSettingsException">If the does not exist and a default one is not available, this exception is launched.</exception>
        public void LoadHM800Settings(string settingsFileName, string settingsPath, string defaultsPath, HM800Device device)
        {
            /////////////////////
            // Support files ////
            /////////////////////

            // Check if needed support files are available in the settings directory
            // If not copy them from default directory
            string settingsFile = Path.Combine(settingsPath, settingsFileName);
            // On first use, or after the settings file was deleted, the default settings file is
            // copied into the settings folder.
            if (!File.Exists(settingsFile))
            {
                // Copy deault file
                _scriptHelper.CopyDefaultFileToCurrent(settingsFileName, defaultsPath, settingsPath);
            }

            // Check if the file was copied from the default file. If not
            if (!File.Exists(settingsFile))
            {
                // Reached only when the default file was missing too. The error is logged and
                // thrown, and the additional files are not copied.
                _logger.ErrorFormatted(CultureInfo.InvariantCulture, Devices.Properties.Resource.HM800SetupHelper_LoadHM800Settings_The_settings_file__0__was_not_found_, settingsFile);
                throw new MissingSettingsException(string.Format(CultureInfo.InvariantCulture, Devices.Properties.Resource.HM800SetupHelper_LoadHM800Settings_The_settings_file__0__was_not_found_, settingsFile));
            }

            // Runs only after the main settings file exists. Every other missing default file, of
            // any extension, is copied, and existing files are left as they are.
            CopyAdditionalSettingsFiles(defaultsPath, settingsPath);

            // This overload takes the full file path, not the settings folder.
            LoadHM800Settings(device, settingsFile);
        }

        private void CopyAdditionalSettingsFiles(string defaultsPath, string settingsPath)
        {
            // Only files directly in the defaults folder are listed. A file already present in the
            // settings folder is skipped.
            foreach (string defaultFile in Directory.EnumerateFiles(defaultsPath))
            {
                var fileName = Path.GetFileName(defaultFile);
                if (!string.IsNullOrEmpty(fileName))
                {
                    var destinationFile = Path.Combine(settingsPath, fileName);
                    if (!File.Exists(destinationFile))
                    {
                        _scriptHelper.CopyDefaultFileToCurrent(fileName, defaultsPath, settingsPath);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the hm800 settings.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="settingsPath">The settings path.</param>
        /// <exception cref="DeviceEnableException"></exception>
        public void LoadHM800Settings(HM800Device device, string settingsPath)
        {
            // Only these four exception types are turned into DeviceEnableException; any other
            // exception passes through unchanged.
            try
            {
                HM800Settings settings = HM800Settings.Deserialize(settingsPath);
                // Device-level settings are applied first, then each module section.
                settings.LoadAllSettings(device);
                
                // Each module section is optional. A null section leaves that module's current
                // values as they are.
                if (settings.AnalogSettings != null)
                {
                    settings.AnalogSettings.LoadAllSettings(device.AnalogModule);
                }

                if (settings.Actuator1Settings != null)
                {
                    settings.Actuator1Settings.LoadAllSettings(device.ActuatorModule1);
                }

                if (settings.Actuator2Settings != null)
                {
                    settings.Actuator2Settings.LoadAllSettings(device.ActuatorModule2);
                }

                if (settings.BDSSettings != null)
                {
                    // BDS settings apply only when the device is a BDSDevice; otherwise the
                    // section is ignored without an error.
                    BDSDevice bdsDevice = device as BDSDevice;
                    if (bdsDevice != null) settings.BDSSettings.LoadAllSettings(bdsDevice.BDSModule);
                }

                if (settings.DspSettings != null)
                {
                    // Both DSP sections apply only to an H2LegacyDevice and are ignored for other
                    // device types.
                    H2LegacyDevice h2LegacyDevice = device as H2LegacyDevice;
                    if (h2LegacyDevice != null) settings.DspSettings.LoadAllSettings(h2LegacyDevice.DspModule);
                }

                if (settings.DspTiltSettings != null)
                {
                    H2LegacyDevice h2LegacyDevice = device as H2LegacyDevice;
                    if (h2LegacyDevice != null) settings.DspTiltSettings.LoadAllSettings(h2LegacyDevice.DspTiltSettingsModule);
                }
            }
            catch (IOException ex)
            {
                throw new DeviceEnableException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        Resource.HM800SetupHelper_LoadHM800Settings_Loading_the_device_settings_from__0__failed___1_,
                        settingsPath,
                        ex.Message),
                    ex);
            }
            catch (XmlException ex)
            {
                // Format and validation failures ask the user to delete the file, because
                // reconnecting copies the default file back when the settings file is missing.
                throw new DeviceEnableException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        Resource.HM800SetupHelper_LoadHM800Settings_Loading_the_device_settings_from__0__failed__Delete_the_settings_file_and_reconnect_to_restore_default_settings___1_,
                        settingsPath,
                        ex.Message),
                    ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new DeviceEnableException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        Resource.HM800SetupHelper_LoadHM800Settings_Loading_the_device_settings_from__0__failed___1_,
                        settingsPath,
                        ex.Message),
                    ex);
            }
            catch (PropertyValueValidationException ex)
            {
                throw new DeviceEnableException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        Resource.HM800SetupHelper_LoadHM800Settings_Loading_the_device_settings_from__0__failed__Delete_the_settings_file_and_reconnect_to_restore_default_settings___1_,
                        settingsPath,
                        ex.Message),
                    ex);
            }
        }
        #endregion
    }
}
