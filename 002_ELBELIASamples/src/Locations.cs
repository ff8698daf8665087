/*
 * Builds file system paths under a folder on the root of the system drive: the app data folder,
 * the service error log folder and a separate data tree with device and config subfolders. Every
 * path is rebuilt from the system directory and resource strings on each access, so nothing is
 * cached.
 */
using System;
using System.IO;
using ELBELIA.Samples.Properties;

namespace ELBELIA.Samples
{
    public class Locations
    {
        public static string AppDataRoot
        {
            get
            {
                var programData = Path.Combine(GetAllaLixRoot(), Resources.AppNameCombined);
                return programData;
            }
        }

        private static string GetAllaLixRoot()
        {
            // GetDirectoryRoot on the system directory gives its drive root, for example C:\ for
            // C:\Windows\System32. The CompanyNameCombined resource is then appended as a folder.
            return Path.Combine(Directory.GetDirectoryRoot(Environment.SystemDirectory), Resources.CompanyNameCombined);
        }

        public static string ErrorLogsRoot
        {
            get
            {
                // Error logs sit under a fixed service subfolder of the shared root, not under
                // AppDataRoot.
                return Path.Combine(GetAllaLixRoot(), "ELBELIA.Service", ErrorLogsFolderName);
            }
        }

        public const string ErrorLogsFolderName = "ErrorLogs";
        private const string MelbevoFolderName = "Melbevo";
        private const string DevicesFolderName = "Devices";
        private const string SDKLogsFolderName = "ELBELIA.SDK";
        private const string ConfigFolderName = "Config";

        /// <summary>
        /// Uses the same root as GetAllaLixRoot, but computes it inline.
        /// </summary>
        public static string MelbevoDataRoot => Path.Combine(Directory.GetDirectoryRoot(Environment.SystemDirectory), Resources.CompanyNameCombined, MelbevoFolderName);
        public static string MelbevoDeviceRoot => Path.Combine(MelbevoDataRoot, DevicesFolderName);
        public static string MelbevoConfigRoot => Path.Combine(MelbevoDataRoot, ConfigFolderName);

        /// <summary>
        /// Produces a file name such as "&lt;AppNameCombined&gt;_log.txt".
        /// </summary>
        public static string ErrorLogFileName => $"{Resources.AppNameCombined}_log.txt";

        /// <summary>
        /// This is a relative folder name. Program.FindAssembly appends it to the configured
        /// devices folder.
        /// </summary>
        public static string DeviceBinaries => "Binaries";
    }
}
