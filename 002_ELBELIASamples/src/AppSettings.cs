/*
 * Holds application settings that are saved as indented JSON in a config file relative to the
 * working directory. Load reads and deserializes that file, and falls back to the cached Default
 * instance when the file is absent or reading or parsing throws. Save replaces the file with this
 * object's serialized properties. Refresh reloads from disk but copies only the devices folder and
 * the active grain gage folder into this instance. ConfigFolder and DevicesFolder return fixed
 * relative folder names when they are unset.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace ELBELIA.Samples
{
    public class AppSettings : IAppSettings
    {
        /// <summary>
        /// The path is relative, so Save and Load resolve it against the process's current
        /// directory.
        /// </summary>
        public const string AppConfigPath = "ELBELIA.Service.config";
                
        private static AppSettings _default;
        private string _devicesFolder;
        private string _configFolder;
                                        
        public static AppSettings Default
        {
            // Built on first access and then cached. Load returns this same shared object when it
            // falls back, so changes made to that result also change Default.
            get { return _default ?? (_default = new AppSettings { ConfigFolder = DefaultConfigFolderPath, DevicesFolder = DefaultDevicesFolderPath, ActiveGrainGageFolder = string.Empty, SkipInitialization = false, SkipModuleValidation = false, SkipSettingsRefresh = false, ErrorLogFolderPath = Locations.ErrorLogsRoot, ImperialUnits = true}); }
        }

        public string ConfigFolder
        {
            // A null value, whether set explicitly or left null by deserialization, becomes
            // "Config" on the next read and is cached.
            get { return _configFolder ?? (_configFolder = DefaultConfigFolderPath); }
            set { _configFolder = value; }
        }

        public string DevicesFolder
        {
            // Same fallback as ConfigFolder, but to "HM800".
            get { return _devicesFolder ?? (_devicesFolder = DefaultDevicesFolderPath); }
            set { _devicesFolder = value; }
        }

        public string ActiveGrainGageFolder { get; set; }

        public string ErrorLogFolderPath { get; set; }

        public bool SkipModuleValidation { get; set; }

        public bool SkipInitialization { get; set; }

        public bool SkipSettingsRefresh { get; set; }

        public bool ImperialUnits { get; set; }

        public static string DefaultDevicesFolderPath
        {
            get { return @"HM800"; }
        }

        public static string DefaultConfigFolderPath
        {
            get { return @"Config"; }
        }

        public void Save()
        {
            var contents = JsonConvert.SerializeObject(this, new JsonSerializerSettings{Formatting = Formatting.Indented});

            if (File.Exists(AppConfigPath))
            {
                File.Delete(AppConfigPath);
            }

            File.WriteAllText(AppConfigPath, contents);
        }

        public void Refresh()
        {
            // Only the two properties below are copied, so ImperialUnits, the skip flags and the
            // folders not listed keep their in-memory values. When the file is missing, Default's
            // values are copied instead.
            var settings = Load();
            DevicesFolder = settings.DevicesFolder;
            ActiveGrainGageFolder = settings.ActiveGrainGageFolder;
        }

        public static AppSettings Load()
        {
            if (File.Exists(AppConfigPath))
            {
                try
                {
                    var contents = File.ReadAllText(AppConfigPath);

                    if (App.Logger != null)
                    {
                        App.Logger.DebugFormat("Loaded settings: {0}", contents);
                    }

                    // A failed read or parse is caught below and ends at the Default return. A
                    // file whose whole content is the JSON literal null deserializes to null and
                    // is returned as such.
                    return JsonConvert.DeserializeObject<AppSettings>(contents);
                }
                catch (Exception e)
                {
                    if (App.Logger != null)
                    {
                        App.Logger.Error(e.Message, e);
                    }
                }
            }

            return Default;
        }
    }
}
