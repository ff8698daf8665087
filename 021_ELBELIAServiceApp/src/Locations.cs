/*
 * Builds fixed folder paths from the root of the drive that holds the system directory plus names
 * taken from resources and constants. The class keeps no state: every property combines strings
 * again on each read. Only Path.Combine is used here, so no folder is created or checked.
 */
using System;
using System.IO;
using ELBELIA.ServiceApp.Properties;

namespace ELBELIA.ServiceApp
{
    public class Locations
    {
        /// <summary>
        /// Public so callers can reuse the folder name; ErrorLogsRoot puts it under a service
        /// folder.
        /// </summary>
        public const string ErrorLogsFolderName = "ErrorLogs";
        
        //Melbevo specific locations
        private const string MelbevoFolderName = "Melbevo";
        private const string DevicesFolderName = "Devices";
        private const string SDKLogsFolderName = "ELBELIA.SDK";
        private const string ConfigFolderName = "Config";

        /// <summary>
        /// For example, C:\ plus the company folder plus the combined app name from resources.
        /// </summary>
        public static string AppDataRoot
        {
            get
            {
                var allaLixRoot = GetAllaLixRoot();

                var root = Path.Combine(allaLixRoot, Resources.AppNameCombined);

                return root;
            }
        }

        /// <summary>
        /// Uses the fixed folder "ELBELIA.Service" rather than Resources.AppNameCombined, so this
        /// path does not follow the app name.
        /// </summary>
        public static string ErrorLogsRoot
        {
            get
            {
                return Path.Combine(GetAllaLixRoot(), "ELBELIA.Service", ErrorLogsFolderName);
            }
        }


        public static string MelbevoDataRoot
        {
            // GetDirectoryRoot of the system directory gives the drive root, so with a system
            // directory of C:\Windows\System32 the root is C:\ followed by the company and Melbevo
            // folders.
            get { return Path.Combine(Directory.GetDirectoryRoot(Environment.SystemDirectory), 
				Resources.CompanyNameCombined, MelbevoFolderName); }
        }

        /// <summary>
        /// The Devices folder under the Melbevo data root.
        /// </summary>
        public static string MelbevoDeviceRoot
        {
            get { return Path.Combine(MelbevoDataRoot, DevicesFolderName); }

        }       

        public static string MelbevoConfigRoot
        {
            get { return Path.Combine(MelbevoDataRoot, ConfigFolderName); }

        }

        /// <summary>
        /// The file name is built from the app name, for example "&lt;AppNameCombined&gt;_log.txt".
        /// </summary>
        public static string ErrorLogFileName =>
            $"{Resources.AppNameCombined}_log.txt";

        public static string DeviceBinaries => "Binaries";

        /// <summary>
        /// Applies the same drive-root rule as MelbevoDataRoot, but stops at the company folder.
        /// </summary>
        private static string GetAllaLixRoot()
        {
            var root = Path.Combine(Directory.GetDirectoryRoot(Environment.SystemDirectory), Resources.CompanyNameCombined);
            return root;
        }
    }
}
