/*
 * An abstract base for loadable plugins. It leaves every IPlugin member abstract for subclasses to
 * supply and adds one shared helper that writes the default plugin image to the temp folder and
 * returns its path.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using ELBELIA.Devices;
using ELBELIA.Plugins.Properties;

namespace ELBELIA.Plugins
{
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public abstract class Plugin : IPlugin
    {
        public abstract event EventHandler Disposed;

        public abstract event EventHandler LoadStateChanged;

        public abstract PluginConfiguration Configuration { get; }

        public abstract IPluginCreator Creator { get; }

        public abstract string DisplayName { get; }

        public abstract string Image { get; }

        public abstract Exception LoadError { get; }

        public abstract string LoadErrorMessage { get; }

        public abstract PluginLoadState LoadState { get; }

        public abstract PluginManifest Manifest { get; }

        public abstract string Name { get; }

        public abstract IEnableable PluginInterface { get; }

        public abstract Type PluginInterfaceType { get; }

        public abstract Func<Task<string>> RepairFunction { get; }

        public abstract string RepairMessage { get; }

        public abstract bool RequiresGrainGage { get; }

        public abstract string Version { get; }

        public abstract void Dispose();

        public abstract Task Load();

        public const string DefaultImageName = @"_defaultplugin.png";
        /// <summary>
        /// Returns the temp path even when the write failed or was skipped, so the file may not
        /// exist. With overwriteExisting false, no file work is done at all.
        /// </summary>
        public static string GetDefaultImage(bool overwriteExisting = true)
        {
            // A fixed file name in the user's temp folder, so every caller shares one file and
            // each call with overwriteExisting true replaces it.
            var tempPath = Path.Combine(System.IO.Path.GetTempPath(), DefaultImageName);
            // Only IOException is caught; other failures, such as a denied access, propagate to
            // the caller.
            if (overwriteExisting)
            {
                try
                {
                    if (File.Exists(tempPath))
                        File.Delete(tempPath);
                    Resources.DefaultPluginImage.Save(tempPath);
                }
                catch (IOException)
                {
                    //the exception is swallowed here: throwing it would leave values unset that would then have to be
                    //handled downstream, and a missing default image does not affect the application in a meaningful way.
                }
            }
            return tempPath;
        }
    }
}
