/*
 * Imports a legacy XML settings file into a copy of the current H2Settings. The legacy file is
 * flattened into groups: one per XML element, whose direct leaf children become name/value
 * settings. Groups from a fixed list are then translated into the copy's H2GrainGage group. Names
 * that already exist there take the legacy value, actuator settings are renamed by actuator and
 * sub number, and a few other settings are mapped to their new names. The settings passed in are
 * cloned first, so the caller's instance is not changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.VCG.Properties;

namespace ELBELIA.Devices.VCG
{
    public static class SettingsMigrator
    {
        public static H2Settings ConvertHM800ToH2Settings(string legacyFilePath, H2Settings currentSettings)
        {
            var legacySettings = new Dictionary<string, List<H2Settings.Setting>>();

            // Throws if the file is missing, empty or not well-formed XML, and this happens before
            // anything is cloned.
            RetrieveLegacySettings(legacyFilePath, legacySettings);

            H2Settings newSettings = H2Settings.Clone(currentSettings);

            foreach (var pair in legacySettings)
            {
                // Empty groups, such as an element that holds only nested groups, are skipped.
                if (pair.Value.Count == 0)
                {
                    continue;
                }

                switch (pair.Key)
                {
                    case "HM800Settings":
                    case "Actuator1Settings":
                    case "Actuator2Settings":
                    case "AnalogSettings":
                    case "DspSettings":
                        TranslateToH2GrainGage(pair, newSettings);
                        break;
                    // Tilt settings and any unlisted group are ignored.
                    case "DspTiltSettings":
                    default: break;
                }
            }

            return newSettings;
        }

        private static void RetrieveLegacySettings(string settingsFilePath, Dictionary<string, List<H2Settings.Setting>> settings)
        {
            if (!File.Exists(settingsFilePath))
            {
                throw new ArgumentException("Settings file does not exist. " + settingsFilePath, nameof(settingsFilePath));
            }

            string settingsFileContent = File.ReadAllText(settingsFilePath);
            if (string.IsNullOrEmpty(settingsFileContent))
            {
                throw new MissingSettingsException("Settings file is empty. " + settingsFilePath);
            }

            XElement element = XElement.Parse(settingsFileContent);

            // The root element's local name becomes a group holding the root's leaf children.
            AddSettingsFromElement(element.Name.LocalName, element, settings);
        }

        [System.ComponentModel.Localizable(false)]
        private static void TranslateToH2GrainGage(KeyValuePair<string, List<H2Settings.Setting>> settings, H2Settings currentSettings)
        {
            var groupName = settings.Key;
            // Requires an H2GrainGage/GrainGageType entry in the settings being updated; otherwise
            // the indexer returns null and reading Value throws.
            var graingageType = GetGraingageTypeFromString(currentSettings["H2GrainGage", "GrainGageType"].Value);

            foreach (H2Settings.Setting legacySetting in settings.Value)
            {
                if (legacySetting.Name.Equals("MinimumWeightThreshold"))
                {
                    continue; // this setting doesn't apply to H2GG
                }

                // A name that already exists in H2GrainGage takes precedence over the actuator and
                // rename rules below; TranslateValue adapts the value to the current setting's
                // vocabulary.
                H2Settings.Setting setting = currentSettings["H2GrainGage", legacySetting.Name];
                if (setting != null)
                {
                    // The new setting exists as is in the current settings, translate and use the value
                    currentSettings.Set("H2GrainGage", legacySetting.Name,
                        TranslateValue(setting.Value, legacySetting.Value));
                    continue;
                }

                if (groupName.Contains("Actuator") || legacySetting.Name.Contains("Actuator"))
                {
                    // The setting didn't exist in H2GG, but does map to an old actuator setting
                    string actuatorNumber = "0";
                    // actuatorNumber is the first digit of the group name, or 0 when only the
                    // setting name mentions Actuator.
                    if (groupName.Contains("Actuator"))
                    {
                        actuatorNumber = Regex.Match(groupName, @"\d").Value;
                    }

                    // subNumber is the first digit in the setting name, or empty when there is
                    // none; a failed match has Index 0, and TryParse then leaves subIndex at 0.
                    var match = Regex.Match(legacySetting.Name, @"\d");
                    string subNumber = match.Value;
                    int.TryParse(subNumber, out int subIndex);

                    if (legacySetting.Name.Contains("Type"))
                    {
                        // Type settings are dropped only for a Classic gage, from the base group,
                        // with a value containing Pneumatic and a sub number below 5. Otherwise,
                        // e.g. Actuator3Type in group Actuator2Settings, the value goes to
                        // ActuatorType_23.
                        if (graingageType != GrainGageType.Classic || !actuatorNumber.Equals("0")
                            || !legacySetting.Value.Contains("Pneumatic") || subIndex >= 5)
                        {
                            string typePropertyName = "ActuatorType_" + actuatorNumber + subNumber;
                            currentSettings.Set("H2GrainGage", typePropertyName, legacySetting.Value);
                        }
                    }
                    else
                    {
                        // The target name is the setting name from its first digit onward,
                        // followed by _ and the two numbers. For example, OpenTime in
                        // Actuator1Settings becomes OpenTime_1, and Actuator3Delay there becomes
                        // 3Delay_13. The value is written only if that target already exists.
                        string destinationPropertyName = legacySetting.Name.Substring(match.Index) + "_" + actuatorNumber + subNumber;

                        var settingToChange = currentSettings["H2GrainGage", destinationPropertyName];
                        if (settingToChange != null)
                        {
                            currentSettings.Set("H2GrainGage", destinationPropertyName,
                                TranslateValue(settingToChange.Value, legacySetting.Value));
                        }
                    }

                    // Actuator-related settings never reach the rename table.
                    continue;
                }

                // The setting was renamed in H2GG
                switch (legacySetting.Name)
                {
                    // Names that are in neither this table nor H2GrainGage are dropped.
                    case "EvacuationTime":
                        currentSettings.Set("H2GrainGage", "EvacuationDelay", legacySetting.Value);
                        break;
                    case "TripWeightThreshold":
                        currentSettings.Set("H2GrainGage", "WeightTripThreshold", legacySetting.Value);
                        break;
                    case "TotalSubSampleCount":
                        currentSettings.Set("H2GrainGage", "MaxSubCycleCount", legacySetting.Value);
                        break;
                    case "LevelClearDelay":
                        currentSettings.Set("H2GrainGage", "ClearDelay", legacySetting.Value);
                        break;
                    case "LevelTripTrigger":
                        // Classic gages keep their current level trip source.
                        if (graingageType != GrainGageType.Classic)
                        {
                            currentSettings.Set("H2GrainGage", "LevelTripSource", legacySetting.Value);
                        }

                        break;
                    case "MoistureTareWarning":
                        currentSettings.Set("H2GrainGage", "MoistureTareWarningThreshold", legacySetting.Value);
                        break;
                    case "TestWeightChamberVolume":
                        currentSettings.Set("H2GrainGage", "CompensatedChamberVolume", legacySetting.Value);
                        break;
                    case "WeightTareWarning":
                        currentSettings.Set("H2GrainGage", "WeightTare", legacySetting.Value);
                        break;
                    case "TestWeightTareWarning":
                        // The legacy integer is divided by 1000 before formatting, e.g. 250
                        // becomes 0.25; text that is not an integer becomes 0.
                        int.TryParse(legacySetting.Value, out int legacyThreshold);
                        double threshold = legacyThreshold / 1000d;
                        string thresholdValue = GrainGageDataUnits.TestWeightDataSourceFormatter.GetValueAsString(threshold);
                        currentSettings.Set("H2GrainGage", "TestWeightTareWarningThreshold", thresholdValue);
                        break;
                }
            }
        }

        [System.ComponentModel.Localizable(false)]
        private static GrainGageType GetGraingageTypeFromString(string value)
        {
            // Checks run in this order and the first substring found wins; a value matching none
            // gives Unknown.
            if (value.Contains("Classic"))
            {
                return GrainGageType.Classic;
            }

            if (value.Contains("Twin"))
            {
                return GrainGageType.Twin;
            }

            if (value.Contains("Triple"))
            {
                return GrainGageType.Triple;
            }

            if (value.Contains("Stationary"))
            {
                return GrainGageType.Stationary;
            }

            if (value.Contains("ELWS"))
            {
                return GrainGageType.ELWS;
            }

            return GrainGageType.Unknown;
        }

        /// <summary>
        /// Maps a legacy boolean onto the current setting's vocabulary: a legacy Resources.True
        /// turns a current No, False or Disabled into Yes, True or Enabled, and Resources.False
        /// does the reverse. Any other current value is kept, and a legacy value that is neither
        /// true nor false replaces the current value unchanged.
        /// </summary>
        private static string TranslateValue(string originalValue, string newValue)
        {
            if (newValue.Equals(Resources.True, StringComparison.CurrentCultureIgnoreCase))
            {
                if (originalValue.Equals(Resource.No))
                {
                    return Resource.Yes;
                }

                if (originalValue.Equals(Resources.False))
                {
                    return Resources.True;
                }

                if (originalValue.Equals(Resource.Disabled))
                {
                    return Resource.Enabled;
                }

                return originalValue;
            }

            if (newValue.Equals(Resources.False, StringComparison.CurrentCultureIgnoreCase))
            {
                if (originalValue.Equals(Resource.Yes))
                {
                    return Resource.No;
                }

                if (originalValue.Equals(Resources.True))
                {
                    return Resources.False;
                }

                if (originalValue.Equals(Resource.Enabled))
                {
                    return Resource.Disabled;
                }

                return originalValue;
            }
            
            return newValue;
        }

        private static void AddSettingsFromElement(string groupName, XElement xmlElement,
            Dictionary<string, List<H2Settings.Setting>> settings)
        {
            if (string.IsNullOrEmpty(groupName))
            {
                throw new ArgumentException(Resource.SettingsMigrator_AddSettingsFromElement_Group_Name_cannot_be_empty, nameof(groupName));
            }

            if (xmlElement == null)
            {
                throw new ArgumentException(Resource.SettingsMigrator_AddSettingsFromElement_xml_element_cannot_be_empty, nameof(xmlElement));
            }

            var values = new List<H2Settings.Setting>();
            // Only direct children are examined; a child with its own elements recurses as a
            // separate group named after it, so nested groups come out flat.
            foreach (var childElement in xmlElement.Elements())
            {
                if (!childElement.HasElements)
                {
                    values.Add(new H2Settings.Setting(childElement.Name.LocalName, childElement.Value));
                }
                else
                {
                    AddSettingsFromElement(childElement.Name.LocalName, childElement, settings);
                }
            }

            // The group is added after its nested groups; a repeated group name anywhere in the
            // file makes Add throw ArgumentException.
            settings.Add(groupName, values);
        }
    }
}
