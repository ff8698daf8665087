/*
 * Holds device configuration as named groups of name/value string pairs and moves it between three
 * forms: live device properties, this in-memory dictionary, and XML text. LoadSettings and
 * CreateSettings connect devices to the dictionary. They match each group to a device or module by
 * its ModuleName, and each entry to a registered IDeviceSetting by Name. Serialize writes a root
 * H2Settings element with one group element per key, each holding one child element per setting;
 * Deserialize reads that shape back, and Clone chains the two. The indexer, Get and Set give
 * access to single entries, and Diff reports changed values against another instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Linq;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG.Properties;

namespace ELBELIA.Devices.VCG
{
    /// <summary>
    /// A class that encapsulates the concept of an H2Settings file
    /// </summary>
    public class H2Settings : ISerializable
    {
        public const string Filename = "H2Settings.xml";

        /// <summary>
        /// Keyed by group name, which LoadSettings and CreateSettings take from a module's
        /// ModuleName; list order is the order settings are written to XML.
        /// </summary>
        public Dictionary<string, List<Setting>> Settings { get; set; }

        /// <summary>
        /// Calls DspTiltSettings.GetFromH2Settings on every read rather than caching a result.
        /// </summary>
        public DspTiltSettings DspTiltSettings => DspTiltSettings.GetFromH2Settings(this);

        /// <summary>
        /// Gets the value of a specific setting
        /// </summary>
        /// <param name="group">The name of the group where the settings is defined</param>
        /// <param name="name">The name of the setting</param>
        /// <returns>The setting object or null</returns>
        public Setting this[string group, string name]
        {
            get
            {
                // A missing group and a missing name both yield null; within a group the first
                // entry whose name matches exactly, case-sensitively, is returned.
                if (this.Settings.ContainsKey(group))
                {
                    foreach (Setting tuple in this.Settings[group])
                    {
                        if (tuple.Name == name)
                        {
                            return tuple;
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// For given device this will update the settings and its device modules based
        /// upon a settings group matching the device's module name.
        /// </summary>
        /// <remarks>
        /// This searches the groups contained in this.Settings to find one
        /// that matches the device's module name.
        /// </remarks>
        /// <param name="device"></param>
        public void LoadSettings(Device device)
        {
            // The device itself is handled as a module first, so its own group is applied before
            // any of its modules' groups.
            this.LoadSettings((DeviceModule) device);

            foreach (DeviceModule module in device.DeviceModules.OfType<DeviceModule>())
            {
                this.LoadSettings(module);
            }
        }

        /// <summary>
        /// For given deviceModule this will update the settings in the device,
        /// searching the groups contained in this.Settings to find one
        /// that matches the deviceModule's module name.
        /// </summary>
        ///  <param name="device"></param>
        public void LoadSettings(DeviceModule device)
        {
            // A module with no matching group is left unchanged; only a debug line is logged.
            if (!this.Settings.ContainsKey(device.ModuleName))
            {
                device.Logger.Debug("Could not find settings for " + device.ModuleName);
                return;
            }

            var elementIEnumerable = this.Settings[device.ModuleName];
            if (elementIEnumerable == null)
            {
                return;
            }

            // ToDictionary throws ArgumentException if the group holds two settings with the same
            // name, and it does so before any property is set.
            Dictionary<string, string> nameToValueMap =
                elementIEnumerable.ToDictionary(tuple => tuple.Name, tuple => tuple.Value);

            foreach (IDeviceSetting deviceSetting in ((ComponentContainer) device).RegisteredProperties.OfType<IDeviceSetting>()
            )
            {
                // Only settings that are IDevicePropertySetting, or that the container reports
                // through HasSetting, are loaded; entries that CreateSettings accepts only through
                // HasInfo are skipped here.
                if (!(deviceSetting is IDevicePropertySetting || ((ComponentContainer) device).HasSetting(deviceSetting)))
                {
                    continue;
                }

                if (nameToValueMap.ContainsKey(deviceSetting.Name))
                {
                    try
                    {
                        // The stored string is parsed by the setting's own formatter. A parse or
                        // set failure is logged and the loop goes on, so one bad value does not
                        // stop the rest.
                        object value = deviceSetting.Formatter.GetValueFromString(nameToValueMap[deviceSetting.Name]);
                        ((ComponentContainer) device).TrySetPropertyValue(deviceSetting.Name, value);
                    }
                    catch (Exception e)
                    {
                        device.Logger.ErrorFormatted("Failed to set setting {0} with value {1}", deviceSetting.Name,
                            nameToValueMap[deviceSetting.Name]);
                        device.Logger.Error(e.Message, e);
                    }
                }
                else
                {
                    // A registered setting that is absent from the file keeps its current property
                    // value.
                    device.Logger.WarnFormatted("Could not find a stored setting for {0}", deviceSetting.Name);
                }
            }
        }

        /// <summary>
        /// Generates a populated settings from a device.
        /// </summary>
        /// <param name="device">A device</param>
        /// <returns>A settings object</returns>
        public static H2Settings CreateSettings(Device device)
        {
            var settings = new H2Settings
                           {
                               Settings = new Dictionary<string, List<Setting>>()
                           };
            // The device's own group is added even when empty, while module groups are added only
            // when they hold at least one setting. A module whose ModuleName is already present
            // makes Dictionary.Add throw.
            var entry = CreateSettings((DeviceModule) device);
            settings.Settings.Add(entry.Key, entry.Value);

            foreach (DeviceModule module in device.DeviceModules.OfType<DeviceModule>())
            {
                var moduleSettings = CreateSettings(module);
                if (moduleSettings.Value != null && moduleSettings.Value.Count > 0)
                {
                    settings.Settings.Add(moduleSettings.Key, moduleSettings.Value);
                }
            }

            return settings;
        }

        public static H2Settings Clone(H2Settings source)
        {
            // Round-trips through the XML text, so the copy shares no Setting or list instances
            // with source.
            return Deserialize(source.Serialize());
        }

        public static KeyValuePair<string, List<Setting>> CreateSettings(DeviceModule device)
        {
            var values = new List<Setting>();

            foreach (IDeviceSetting deviceSetting in ((ComponentContainer) device).RegisteredProperties.OfType<IDeviceSetting>()
            )
            {
                // Accepts the same settings as LoadSettings plus those the container reports
                // through HasInfo, so info values are written out even though LoadSettings does
                // not read them back.
                if (!(deviceSetting is IDevicePropertySetting || ((ComponentContainer) device).HasSetting(deviceSetting)
                                                              || ((ComponentContainer) device).HasInfo(deviceSetting)))
                {
                    continue;
                }

                // Without a formatter the value has no text form, so it is dropped; an error is
                // logged only for real settings, not for info entries.
                if (deviceSetting.Formatter == null)
                {
                    if (((ComponentContainer) device).HasSetting(deviceSetting))
                    {
                        device.Logger.Error("Cannot serialize " + deviceSetting.Name + " because it does not have a formatter");
                    }

                    continue;
                }

                var stringValue = deviceSetting.Formatter.GetValueAsString(deviceSetting.Value);
                values.Add(new Setting(deviceSetting.Name, stringValue));
            }

            return new KeyValuePair<string, List<Setting>>(device.ModuleName, values);
        }

        /// <summary>
        /// Deserializes the H2Settings from the XML
        /// </summary>
        /// <param name="xmlString">The xml string</param>
        /// <returns>A new instance of H2Settings
        /// </returns>
        public static H2Settings Deserialize(string xmlString)
        {
            XElement element = XElement.Parse(xmlString);

            var settings = new Dictionary<string, List<Setting>>();
            // Descendants finds group elements at any depth. Within a group, every descendant
            // element becomes a setting named by its local name, with its text content as the
            // value.
            foreach (XElement groupElement in element.Descendants("group"))
            {
                string groupName = (string) groupElement.Attribute("name");
                var groupStuff = new List<Setting>();
                foreach (XElement settingsElement in groupElement.Descendants())
                {
                    groupStuff.Add(new Setting(settingsElement.Name.LocalName, settingsElement.Value));
                }

                // A repeated group name makes Dictionary.Add throw ArgumentException.
                settings.Add(groupName, groupStuff);
            }

            return new H2Settings {Settings = settings};
        }

        public string Serialize()
        {
            const string rootName = "H2Settings";
            // Each setting name becomes an element name through the implicit string-to-XName
            // conversion, so a name that is not a valid XML name throws here. Example: group Dsp
            // with Gain=2 gives <H2Settings><group name="Dsp"><Gain>2</Gain></group></H2Settings>.
            XElement value = new XElement(rootName,
                                          from pair in Settings
                                          select
                                              new XElement("group", new XAttribute("name", pair.Key), from s in pair.Value
                                                           select new XElement(s.Name, s.Value)));

            return value.ToString();
        }

        public static string Serialize(string filePath, H2Settings settings)
        {
            // The path is checked before serializing; the XML text written to disk is also
            // returned to the caller.
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            string xmlString = settings.Serialize();
            File.WriteAllText(filePath, xmlString);
            return xmlString;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Stores the whole settings document as one XML string under the key H2Settings.
            info.AddValue("H2Settings", this.Serialize());
        }

        /// <summary>
        /// A mutable name/value pair; both parts stay strings and are interpreted only by a
        /// formatter in LoadSettings or Get.
        /// </summary>
        public class Setting
        {
            public Setting()
            {
            }

            public Setting(string name, string stringValue)
            {
                this.Name = name;
                this.Value = stringValue;
            }

            public string Name { get; set; }

            public string Value { get; set; }
        }

        public T Get<T>(string group, DeviceProperty property)
        {
            return this.Get<T>(group, property.Name, property.Formatter);
        }
        
        /// <summary>
        /// Looks up the raw string through the indexer, then converts it with the supplied
        /// formatter.
        /// </summary>
        public T Get<T>(string group, string propertyName, IDevicePropertyValueFormatter formatter)
        {
            var setting = this[group, propertyName];
            T val;
                
            // A DefaultValueFormatter gets no conversion: the raw string is returned when T is
            // string, otherwise default(T), e.g. 0 for int.
            if (formatter is DefaultValueFormatter)
            {
                if (typeof(T) == typeof(string))
                {
                    return (T) (object) setting.Value;
                }

                return default(T);
            }

            try
            {
                val = (T) formatter.GetValueFromString(setting.Value);
            }
            catch (FormatException)
            {
                // If a DecimalValueFormatter rejects the text, it is parsed again as a double with
                // the invariant culture, so "3.5" yields 3.5 in any current culture. The unboxing
                // cast then succeeds only when T is double. Other formatters rethrow.
                if (formatter is DecimalValueFormatter)
                {
                    val = (T) (object) double.Parse(setting.Value, CultureInfo.InvariantCulture);
                }
                else
                {
                    throw;
                }
            }

            return val;
        }

        /// <summary>
        /// Works as an upsert: a missing group is created, a missing setting is appended to its
        /// group, and an existing setting has its value replaced.
        /// </summary>
        public void Set(string group, string propertyName, string value)
        {
            var setting = this[group, propertyName];
            if (setting == null)
            {
                List<Setting> settingList;
                if (this.Settings.ContainsKey(group))
                {
                    settingList = this.Settings[group];
                }
                else
                {
                    settingList = new List<Setting>();
                    this.Settings.Add(group, settingList);
                }

                setting = new Setting(propertyName, value);
                settingList.Add(setting);
            }

            setting.Value = value;
        }

        public static H2Settings FromFile(string filepath)
        {
            // A missing file yields null instead of an exception; parse errors from Deserialize
            // still propagate.
            if (!File.Exists(filepath))
            {
                return null;
            }

            return Deserialize(File.ReadAllText(filepath));
        }

        /// <summary>
        /// Lists each entry of this instance that differs from other, one line per setting. Only
        /// this instance's groups are walked, so entries that exist only in other are not reported.
        /// </summary>
        internal string Diff(H2Settings other)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var pair in this.Settings)
            {
                AppendDifferences(other, pair, sb);
            }

            return sb.ToString();
        }

        private static void AppendDifferences(H2Settings other, KeyValuePair<string, List<Setting>> grp,
                                              StringBuilder sb)
        {
            foreach (Setting setting in grp.Value)
            {
                // When other lacks the whole group, every setting is listed as Name: value with no
                // arrow.
                if (!other.Settings.ContainsKey(grp.Key))
                {
                    sb.AppendLine(setting.Name + ": " + setting.Value);
                    continue;
                }

                Setting matchingSetting = other[grp.Key, setting.Name];
                // A changed value prints as Name: old -> new (e.g. Gain: 2 -> 3), and a setting
                // missing from other's group prints as Name: value; values are compared ordinally
                // and case-sensitively.
                if (matchingSetting == null || matchingSetting.Value != setting.Value)
                {
                    sb.AppendLine(matchingSetting != null
                                      ? setting.Name + ": " + setting.Value + " -> " + matchingSetting.Value
                                      : setting.Name + ": " + setting.Value);
                }
            }
        }
    }
}
