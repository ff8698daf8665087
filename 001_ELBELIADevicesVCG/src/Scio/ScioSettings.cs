/*
 * Persists the two public export-tracking properties as JSON in a Settings folder under the
 * configuration root. Load and Save both resolve the file through GetOrCreateConfigPath, which
 * creates the folder when it is missing. Load copies values from a deserialized instance into this
 * one rather than replacing it.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace ELBELIA.Devices.VCG.Scio
{
    public class ScioSettings
    {
        private readonly string _configRoot;
        private readonly string _pluginRoot;
        private readonly IDeviceLogger _logger;
        internal const string SettingsDirName = "Settings";
        internal const string ScioSettingsFileName = "scioSettings.json";

        public bool ExportPending { get; set; }
        public DateTime LastExport { get; set; }

        public ScioSettings(string configRoot, string pluginRoot, IDeviceLogger logger)
        {
            _configRoot = configRoot;
            _pluginRoot = pluginRoot;
            _logger = logger;
        }

        /// <summary>
        /// Load the scioSettings from the JSON file.
        /// </summary>
        public void Load(ScioModule scioModule)
        {
            string cfgFile = GetOrCreateConfigPath(SettingsDirName, ScioSettingsFileName);
            // With no file present, the properties keep their current values, which are false and
            // DateTime.MinValue on a new instance.
            if (File.Exists(cfgFile))
            {
                var settings = JsonConvert.DeserializeObject<ScioSettings>(File.ReadAllText(cfgFile));
                // Empty file content deserializes to null, and the existing values are then left
                // untouched.
                if (null == settings)
                    return;
                ExportPending = settings.ExportPending;
                LastExport = settings.LastExport;
            }
        }

        public void Save(ScioModule scioModule)
        {
            string cfgFile = GetOrCreateConfigPath(SettingsDirName, ScioSettingsFileName);
            if (File.Exists(cfgFile))
                File.Delete(cfgFile);
            // By default Json.NET writes only the public properties, so the private roots and the
            // logger are not stored.
            var cfgText = JsonConvert.SerializeObject(this);
            File.WriteAllText(cfgFile, cfgText);
        }

        internal string GetOrCreateConfigPath(string configDirectoryName, string filename)
        {
            // For example, a configRoot of "cfg" gives "cfg/Settings/scioSettings.json" (with the
            // platform's separator).
            string rootPath = Path.Combine(_configRoot, configDirectoryName);
            string cfgPath = Path.Combine(rootPath, filename);
            if (!Directory.Exists(rootPath))
                Directory.CreateDirectory(rootPath);
            return cfgPath;
        }
    }
}
