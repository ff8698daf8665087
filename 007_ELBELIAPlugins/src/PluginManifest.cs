using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.IO;

namespace ELBELIA.Plugins
{
    /// <summary>
    ///     Represents the manifest file that accompanies plugins within Melbevo. The manifest file is a JSON-formatted file that
    ///     contains
    ///     information needed by the host to properly load and initialize the plugin.
    /// </summary>
    public class PluginManifest
    {
        /// <summary>
        ///     Used to compare plugins and enforce the Mixer-only rule of interaction. If this value is not set properly, the
        ///     plugin
        ///     framework will not allow it to check out a mixer and the plugin will throw an error.
        /// </summary>
        public const string DEVELOPER_KEY_VALUE = @"DEVELOPER_KEY_PLACEHOLDER";
        /// <summary>
        /// Manifest files use this extension, for example "MPNT.json" for the built-in note-taking
        /// plugin.
        /// </summary>
        public const string Extension = ".json";
        public const string LicenseExtension = ".lic";

        /// <summary>
        /// Manifests count as equal when PluginId, PluginName and PluginToken all match; versions
        /// and paths are ignored.
        /// </summary>
        protected bool Equals(PluginManifest other)
        {
            return PluginId.Equals(other.PluginId) && string.Equals(PluginName, other.PluginName) && string.Equals(PluginToken, other.PluginToken);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((PluginManifest) obj);
        }

        /// <summary>
        /// Uses the same three fields as Equals, so equal manifests always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = PluginId.GetHashCode();
                hashCode = (hashCode*397) ^ (PluginName != null ? PluginName.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (PluginToken != null ? PluginToken.GetHashCode() : 0);
                return hashCode;
            }
        }

        /// <summary>
        ///     Determines any additional assemblies that will be preloaded in order to run the plugin. For cases where the plugin
        ///     does not leave an appropriate assembly in the %ApplicationPath%, add the name of the assembly to this list.
        /// </summary>
        public IList<string> AssembliesToPreload { get; set; }

        /// <summary>
        ///     Denotes that the plugin is dependent on another set of functionality that is contained in a separate plugin.
        /// </summary>
        public ComponentDependency[] Dependencies { get; set; }

        /// <summary>
        ///     Used to compare plugins and enforce the Mixer-only rule of interaction. If this value is not set properly, the
        ///     plugin
        ///     framework will not allow it to check out a mixer and the plugin will throw an error.
        /// </summary>
        public string DeveloperKey { get; set; }

        /// <summary>
        /// Lets a plugin be switched off in its manifest.
        /// </summary>
        public bool Disabled { get; set; }

        /// <summary>
        ///     The name to be shown in various elements of the MelbevoConfigurator.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        ///     The name of the IPluginCreator that can create this plugin.
        /// </summary>
        public string FullyQualifiedCreatorName { get; set; }

        /// <summary>
        ///     The fully qualified name of the loader to attempt to create.
        /// </summary>
        [Obsolete("Use an IPluginCreator and set the FullyQualifiedCreatorName to creat the plugin.")]
        public string FullyQualifiedLoaderName { get; set; }

        /// <summary>
        ///     The name of the plugin as it appears in the assembly. Used by reflection.
        /// </summary>
        [Obsolete("Use an IPluginCreator and set the FullyQualifiedCreatorName to creat the plugin.")]
        public string FullyQualifiedTypeName { get; set; }

        /// <summary>
        ///     The oldest version of Melbevo for which this plugin will work.
        /// </summary>
        public Version MinumumMelbevoVersion { get; set; }

        /// <summary>
        ///     A string that uniquely identifies the Melbevo platform that runs this plugin
        /// </summary>
        public MelbevoPlatform MelbevoPlatform { get; set; }

        /// <summary>
        ///     The name of the assembly that is being loaded into Melbevo.
        /// </summary>
        public string PluginAssemblyName { get; set; }

        /// <summary>
        ///     An list of other files that should stay in the MelbevoDll folder despite the plugin being removed, as they may be
        ///     shared across more than just the one plugin
        /// </summary>
        public IList<string> PluginDataFiles { get; set; }

        /// <summary>
        ///     The type of plugin being loaded into Melbevo, a dll or a script.
        /// </summary>
        public PluginFileType PluginFileType { get; set; }

        /// <summary>
        ///     A GUID that uniquely identifies this plugin.
        /// </summary>
        public Guid PluginId { get; set; }

        /// <summary>
        ///     A string that uniquely identifies this plugin without any added other components.
        /// </summary>
        public string PluginName { get; set; }

        /// <summary>
        ///     An FOUR LETTER string that uniquely identifies this plugin without any added other components.
        /// </summary>
        public string PluginToken { get; set; }

        /// <summary>
        ///     One of two possible values for a plugin type: service or device.
        /// </summary>
        public PluginType PluginType { get; set; }

        /// <summary>
        ///     The current version of the plugin.
        /// </summary>
        public Version PluginVersion { get; set; }

        /// <summary>
        ///     The plugin's informational version (its full version text, with any pre-release tag).
        /// </summary>
        public string PluginInformationalVersion { get; set; }

        /// <summary>
        ///     The name of the folder where the plugin will be installed after moving it into Melbevo.
        /// </summary>
        public string RelativeInstallPath { get; set; }

        /// <summary>
        ///     The name of the script class if a folder has it's own name
        /// </summary>
        public string ScriptClassName { get; set; }

        /// <summary>
        ///     The name of the file in this plugin's directory which contains the script
        /// </summary>
        public string ScriptFileName { get; set; }

        /// <summary>
        ///     Path to the manifest file that describes this plugin
        /// </summary>
        [JsonIgnore]
        public string Path { get; internal set; }

        /// <summary>
        /// Image path relative to the plugin's folder.
        /// </summary>
        public string PluginImageRelativePath { get; set; }

        public bool PluginUninstall { get; set; }

        /// <summary>
        ///     Loads the appropriate details from a JSON-formatted file.
        /// </summary>
        public static PluginManifest FromFile(string filepath)
        {
            // Path is ignored by JSON, so it is set here after parsing. A file containing "null"
            // would leave manifest null and throw here.
            var manifest = FromJson(File.ReadAllText(filepath));
            manifest.Path = filepath;
            return manifest;
        }

        /// <summary>
        ///     Loads the appropriate details from a JSON-formatted string.
        /// </summary>
        public static PluginManifest FromJson(string json)
        {
            // The reader and writer settings must keep the same converters, so that versions,
            // enums and platforms round-trip as strings.
            var settings = new JsonSerializerSettings
                           {
                               NullValueHandling = NullValueHandling.Ignore,
                               Converters =
                                   new List<JsonConverter>
                                   {
                                       new VersionConverter(),
                                       new StringEnumConverter(),
                                       new MelbevoPlatformConverter()
                                   }
                           };

            var plugin = JsonConvert.DeserializeObject<PluginManifest>(json, settings);
            return plugin;
        }

        /// <summary>
        ///     Reads and loads the appropriate details from a stream containing a JSON-formatted string.
        ///     By default this method will not close the stream.
        /// </summary>
        public static PluginManifest FromStream(Stream stream)
        {
            // The StreamReader is never disposed, which is why the stream stays open.
            var json = new StreamReader(stream).ReadToEnd();
            return FromJson(json);
        }

        public static void Save(string filepath, PluginManifest manifest)
        {
            // Any existing file is overwritten. Null properties are left out of the file entirely.
            File.WriteAllText(filepath, ToJson(manifest));
        }

        /// <summary>
        ///     Writes the manifest details to a JSON-formatted string.
        /// </summary>
        public static string ToJson(PluginManifest manifest)
        {
            var settings = new JsonSerializerSettings
                           {
                               NullValueHandling = NullValueHandling.Ignore,
                               Converters =
                                   new List<JsonConverter>
                                   {
                                       new VersionConverter(),
                                       new StringEnumConverter(),
                                       new MelbevoPlatformConverter()
                                   }
                           };

            return JsonConvert.SerializeObject(manifest, Formatting.Indented, settings);
        }

        /// <summary>
        ///     Saves the existing manifest to a JSON-formatted file at the specified path.
        /// </summary>
        public void Save(string filepath)
        {
            Save(filepath, this);
        }
    }
}
