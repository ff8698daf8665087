/*
 * Maps a setting name to its description text through a switch that returns localized resource
 * strings for the known names. Any other name is traced, its language code is stored, and the name
 * is looked up in the _descriptions dictionary, which yields null when the dictionary is null or
 * lacks the key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ELBELIA.Devices.HM800.Properties;

namespace ELBELIA.Devices.HM800 {
    public class HM800DescriptionProvider : DeviceProperties.IDescriptionProvider {
        private const string FileFormat = "SettingDescriptions.{0}.xml";
        private const string XmlPropertyDescription = "description";
        private const string XmlPropertyName = "name";
        private const string XmlSectionSetting = "setting";
        private readonly IDeviceLogger _logger;
        private readonly string _resourcesRoot;
        private Dictionary<string, string> _descriptions;
        private string _filePath;
        private string _languageCode;

        public HM800DescriptionProvider(string resourcesRoot, IDeviceLogger logger) {
            _resourcesRoot = resourcesRoot;
            _logger = logger;
        }

        public string GetDescription(string settingName, string languageCode) {
            switch (settingName) {
             
                // Setting
                case "Actuator":
                    return HM800.Properties.Resources.HM800DescriptionProvider_GetDescription_Settings_used_to_configure_actuators;
                case "Sensors":
                    return ELBELIA.Devices.Properties.Resource.Sensors_Description;
                case "Info":
                    return ELBELIA.Devices.Properties.Resource.Info_Description;
                case "System":
                    return ELBELIA.Devices.Properties.Resource.System_Description;
                case "PrinterEnabled":
                    return ELBELIA.Devices.Properties.Resource.Printer_enabled_or_disabled_description;
                case "OpenStateTime":
                    return ELBELIA.Devices.Properties.Resource.OpenStateTime_Description;
                
                // Both test-weight names share the same description.
                case "TestWeightVolume":
                case "TestWeight":
                    return ELBELIA.Devices.Properties.Resource.TestWeightVolume_Description;
                default:
                    // Written for every unmatched name, even when the dictionary lookup below then
                    // finds a description.
                    Trace.WriteLine(string.Format("No description found for {0}", settingName));
                    _languageCode = languageCode;
                    string description;
                    // The key is normalized first, so " TareMode " is looked up as "tare mode"
                    // trimmed to "taremode"; a null settingName reaches this case and throws at
                    // ToLowerInvariant.
                    return _descriptions != null && _descriptions.TryGetValue(settingName.ToLowerInvariant().Trim(), out description) ? description : null;
            }
        }
    }
}
