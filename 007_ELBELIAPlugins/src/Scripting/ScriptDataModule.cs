/*
 * Gives scripts a small settings store: four string-keyed dictionaries for whole numbers,
 * floating-point numbers, flags and text. They are held in memory and persisted as indented JSON
 * in one file. The store loads the file when created. Each get_ method returns the stored value,
 * or records and returns the caller's default, so defaults reach the file on the next save. The
 * set_ methods replace a value, or remove the key when given null or empty text. Nothing is
 * written until save.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ELBELIA.Plugins.Scripting
{
    public static class ScriptDataModule
    {
        /// <summary>
        /// The simple settings type is intended to be simple and used in scripting.
        /// </summary>
        public class SimpleSettings
        {
            /// <summary>
            /// Starts every dictionary empty, so a settings object read from JSON that lacks a
            /// section still has a usable dictionary for it.
            /// </summary>
            public SimpleSettings()
            {
                this.NumericSettings = new Dictionary<string, int>();
                this.DecimalSettings = new Dictionary<string, double>();
                this.BoolSettings = new Dictionary<string, bool>();
                this.TextSettings = new Dictionary<string, string>();
            }
            
            public Dictionary<string, int> NumericSettings { get; set; }
            public Dictionary<string, double> DecimalSettings { get; set; }
            public Dictionary<string, bool> BoolSettings { get; set; }
            public Dictionary<string, string> TextSettings { get; set; }
        }

        public class SimpleSettingsStore
        {
            private readonly string _filePath;
            private SimpleSettings _settings = new SimpleSettings();

            public SimpleSettingsStore(string filePath)
            {
                // An empty path is refused too, with the same exception as null.
                if (string.IsNullOrEmpty(filePath)) { throw new ArgumentNullException("filePath"); }
                _filePath = filePath;
                // Loads existing values at once; a missing or empty file leaves the settings
                // empty.
                refresh();
            }


            /// <summary>
            /// A miss stores the default. On an empty store, get_int("rows", 4) returns 4 and puts
            /// rows = 4 into NumericSettings, which a later save writes out.
            /// </summary>
            public bool get_bool(string key, bool default_value)
            {
                bool value;
                if (try_get_value(key, _settings.BoolSettings, out value)) 
                { return value; }

                set_value(key, default_value, _settings.BoolSettings);
                return default_value;
            }

            public double get_float(string key, double default_value)
            {
                double value;
                if (try_get_value(key, _settings.DecimalSettings, out value))
                { return value; }

                set_value(key, default_value, _settings.DecimalSettings);
                return default_value;
            }

            public int get_int(string key, int default_value)
            {
                int value;
                if (try_get_value(key, _settings.NumericSettings, out value))
                { return value; }

                set_value(key, default_value, _settings.NumericSettings);
                return default_value;
            }

            public string get_string(string key, string default_value)
            {
                string value;
                if (try_get_value(key, _settings.TextSettings, out value))
                { return value; }

                set_value(key, default_value, _settings.TextSettings);
                return default_value;
            }

            /// <summary>
            /// Replaces the whole cache with the file's content, so values set or defaulted since
            /// the last save are lost. A missing or empty file keeps the cache as it is.
            /// </summary>
            public void refresh()
            {
                if (!File.Exists(_filePath)) { return; }

                var contents = File.ReadAllText(_filePath);
                if (string.IsNullOrEmpty(contents)) { return; }

                //deserialize the settings and replace our internal cache
                var jsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.Indented};
                // Ignoring nulls stops a section written as null from overwriting the dictionary
                // the constructor created. The formatting option has no effect on reading.
                _settings = JsonConvert.DeserializeObject<SimpleSettings>(File.ReadAllText(_filePath), jsonSettings);
            }

            /// <summary>
            /// Writes the entire cache, replacing the file's previous content.
            /// </summary>
            public void save()
            {
                var jsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Formatting = Formatting.Indented };
                var jsonSerialized = JsonConvert.SerializeObject(_settings, jsonSettings);
                File.WriteAllText(_filePath, jsonSerialized);
            }

            /// <summary>
            /// A null value deletes the key, so the next get_bool stores and returns its default
            /// again.
            /// </summary>
            public void set_bool(string key, bool? value)
            {
                if (!value.HasValue)
                {
                    remove_key(key, _settings.BoolSettings);
                }
                else
                {
                    set_value(key, value.Value, _settings.BoolSettings);
                }
            }

            public void set_float(string key, double? value)
            {
                if (!value.HasValue)
                {
                    remove_key(key, _settings.DecimalSettings);
                }
                else
                {
                    set_value(key, value.Value, _settings.DecimalSettings);
                }
            }

            public void set_int(string key, int? value)
            {
                if (!value.HasValue)
                {
                    remove_key(key, _settings.NumericSettings);
                }
                else
                {
                    set_value(key, value.Value, _settings.NumericSettings);
                }
            }

            /// <summary>
            /// Text is removed for null and for an empty string alike, so set_string cannot store
            /// empty text.
            /// </summary>
            public void set_string(string key, string value)
            {
                if (string.IsNullOrEmpty(value))
                {
                    remove_key(key, _settings.TextSettings);
                }
                else
                {
                    set_value(key, value, _settings.TextSettings);
                }
            }

            private void remove_key<T>(string key, Dictionary<string, T> values)
            {
                if (values.ContainsKey(key))
                {
                    values.Remove(key);
                }
            }

            private void set_value<T>(string key, T value, Dictionary<string, T> values)
            {
                if (values.ContainsKey(key))
                { 
                    values[key] = value;
                }
                else
                {
                    values.Add(key, value);
                }
            }

            /// <summary>
            /// Reports a miss with default(T). A null key makes the dictionary throw
            /// ArgumentNullException, as it does in each of these helpers.
            /// </summary>
            private bool try_get_value<T>(string key, Dictionary<string, T> values, out T value)
            {
                if (values.ContainsKey(key))
                {
                    value = values[key];
                    return true;
                }

                value = default(T);
                return false;
            }
        }
    }
}
