/*
 * Manages the on-disk record of installed plugins. It loads every manifest JSON file from the
 * manifests folder. It also uninstalls a plugin in three steps: its listed data files and folders,
 * then its manifest file, then its stored .mpb packages. Paths built from manifest entries are
 * checked against the plugin and manifest folders before anything is deleted. The static methods
 * do the work, and the interface members forward to them so view models can receive an
 * IManifestHelper.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ELBELIA.PluginManager.ViewModels;

using ELBELIA.Plugins;

namespace ELBELIA.PluginManager
{
    /// <summary>
    /// Stateless: all paths come from Alta.Locations and the manifest passed in, so instances are
    /// interchangeable.
    /// </summary>
    public class PluginManifestHelper : IManifestHelper
    {
        void IManifestHelper.Uninstall(PluginManifest manifest)
        {
            Uninstall(manifest);
        }

        IEnumerable<PluginManifest> IManifestHelper.GetInstalledManifests()
        {
            return GetInstalledManifests();
        }

        /// <summary>
        /// The manifest file is keyed by PluginToken, so token "abc" maps to "&lt;manifests
        /// folder&gt;\abc.json". The install screen treats the existence of this file as "already
        /// installed".
        /// </summary>
        public static string GetInstallPath(PluginManifest manifest)
        {
            return Path.Combine(Alta.Locations.MelbevoPluginManifests, manifest.PluginToken + ".json");
        }

        /// <summary>
        /// A manifest that fails to load is logged as a warning and skipped, so one corrupt JSON
        /// file does not hide the other plugins. The list order follows Directory.GetFiles.
        /// </summary>
        public static IList<PluginManifest> GetInstalledManifests()
        {
            List<PluginManifest> manifests = new List<PluginManifest>();

            foreach (var file in Directory.GetFiles(Alta.Locations.MelbevoPluginManifests, "*.json"))
            {
                try
                {
                    var manifest = PluginManifest.FromFile(file);
                    manifests.Add(manifest);
                }
                catch (Exception ex)
                {
                    Core.Logger.Warn(ex.Message, ex);
                }
            }
            return manifests;
        }

        /// <summary>
        /// Deletes what the manifest lists, relative to its install folder under the plugin
        /// directory, then the manifest itself, then any stored packages. Exceptions from the
        /// data-file and manifest deletions propagate to the caller. Only package deletions are
        /// caught individually.
        /// </summary>
        public static void Uninstall(PluginManifest manifest)
        {
            if (manifest.PluginDataFiles != null)
            {
                foreach (var file in manifest.PluginDataFiles)
                {
                    string path = Path.Combine(Alta.Locations.MelbevoPluginDirectory, manifest.RelativeInstallPath, file);
                    string installDirectory = Path.Combine(Alta.Locations.MelbevoPluginDirectory, manifest.RelativeInstallPath);
                    // A data file entry such as "..\\other" could resolve outside the plugin's
                    // install folder. Such entries are skipped rather than deleted.
                    if (!IsInsideDirectory(path, Alta.Locations.MelbevoPluginDirectory) || !IsInsideDirectory(path, installDirectory))
                    {
                        Core.Logger.WarnFormatted("Skipping path outside plugin directory: {0}", path);
                        continue;
                    }
                    // The existence check up front keeps GetAttributes, which needs an existing
                    // path, from being called on entries that are already gone.
                    if (File.Exists(path) || Directory.Exists(path))
                    {
                        // The attribute bit decides between a recursive folder delete, which
                        // removes everything beneath the entry, and a single file delete.
                        if ((File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            if (Directory.Exists(path))
                            {
                                Core.Logger.InfoFormatted("Uninstalling: {0}", path);
                                Directory.Delete(path, true);
                            }
                        }
                        else if (File.Exists(path))
                        {
                            Core.Logger.InfoFormatted("Uninstalling: {0}", path);
                            File.Delete(path);
                        }
                    }
                }
            }

            // Manifest file path, now contained in the manifest directory
            var manifestFile = GetInstallPath(manifest);

            // Uses the same containment rule as the data files, so a token that resolves outside
            // the manifests folder leaves no file deleted.
            if (!IsInsideDirectory(manifestFile, Alta.Locations.MelbevoPluginManifests))
            {
                Core.Logger.WarnFormatted("Skipping path outside manifest directory: {0}", manifestFile);
            }
            else if (File.Exists(manifestFile))
            {
                Core.Logger.InfoFormatted("Uninstalling: {0}", manifestFile);
                File.Delete(manifestFile);
            }

            // Stored packages are named "<PluginName>-<PluginVersion>.mpb", so only files whose part
            // after "Foo-" is a version are matched. A failed delete is logged and the remaining
            // packages are still tried.
            foreach (var installPackage in Directory.GetFiles(Alta.Locations.MelbevoPluginManifests, $"{manifest.PluginName}-*.mpb").Where(f => Version.TryParse(Path.GetFileNameWithoutExtension(f).Substring(manifest.PluginName.Length + 1), out _)))
            {
                // For a plugin named Foo, "Foo-Bar-1.0.mpb" passes the wildcard but leaves
                // "Bar-1.0" after the prefix. That fails Version.TryParse, so another plugin's
                // packages are not removed.
                try
                {
                    File.Delete(installPackage);
                }
                catch (Exception ex)
                {
                    Core.Logger.Error(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Both sides are normalised with GetFullPath, so ".." segments are resolved before
        /// comparing. An empty or null base means the current directory.
        /// </summary>
        private static bool IsInsideDirectory(string path, string baseDirectory)
        {
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            // The trailing separator stops sibling folders from matching. With base "C:\Plugins",
            // "C:\PluginsOld\a" would otherwise pass the prefix test, but "C:\Plugins\" rejects
            // it.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            // The comparison ignores case, so "c:\plugins\x" counts as inside "C:\Plugins\".
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
    }
}
