/*
 * Builds the fixed folder and file paths the plugin manager uses, either combined from
 * Alta.Locations.Root or passed through from Alta.Locations. Each property recomputes its path
 * with Path.Combine on every read, so nothing is cached.
 */
using System;
using System.IO;

namespace ELBELIA.PluginManager
{
    public static class Locations
    {
        /// <summary>
        /// All locations sit under the root of the drive that holds the Windows system directory,
        /// e.g. C:\AllaLix\PluginInstaller.
        /// </summary>
        public static string AppDataRoot
        {
            get
            {
                var root = Alta.Locations.Root;
                return Path.Combine(Path.Combine(root, "AllaLix"), "PluginInstaller");
            }
        }

        public static string AppErrorLogRoot
        {
            get
            {
                // For a root R the result is R\AllaLix\PluginInstaller\ErrorLogs\PluginInstaller,
                // because ErrorLogsRoot nests under AppDataRoot.
                return Path.Combine(ErrorLogsRoot, "PluginInstaller");
            }
        }
        public static string ErrorLogsRoot
        {
            get
            {
                return Path.Combine(AppDataRoot, ErrorLogsFolderName);
            }
        }

        public static string MelbevoAppDataRoot
        {
            get
            {
                var root = Alta.Locations.Root;
                // Gives R\AllaLix\Melbevo for root R, using the three-argument Path.Combine
                // overload where AppDataRoot nests two calls.
                return Path.Combine(root, "AllaLix", "Melbevo");
            }
        }

        public static string AllaLixRoot
        {
            get
            {
                var root = Alta.Locations.Root;
                return Path.Combine(root, "AllaLix");
            }
        }

        /// <summary>
        /// Activation file path: &lt;drive&gt;\AllaLix\Melbevo\System\melbevo.act.
        /// </summary>
        public static string MelbevoLicense
        {
            get { return Path.Combine(SystemFolderPath, ActivationFileName); }
        }

        public static string SystemFolderPath
        {
            get { return Path.Combine(MelbevoAppDataRoot, SystemFolderName); }
        }

        /// <summary>
        /// Both plugin paths are returned unchanged from Alta.Locations.
        /// </summary>
        public static string MelbevoPluginDirectory
        {
            get { return Alta.Locations.MelbevoPluginDirectory; }
        }

        public static string MelbevoPluginManifests
        {
            get { return Alta.Locations.MelbevoPluginManifests; }
        }

        /// <summary>
        /// These folder and file names are joined onto the roots by the properties above.
        /// </summary>
        private const string SystemFolderName = "System";
        private const string ActivationFileName = "melbevo.act";
        private const string ErrorLogsFolderName = "ErrorLogs";
    }
}
