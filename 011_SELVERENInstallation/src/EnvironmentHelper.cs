using System;

namespace SELVEREN.Installation
{
    public static class EnvironmentHelper
    {
        /// <summary>
        /// Major version 6 and above covers Vista and every later Windows release.
        /// </summary>
        public static bool IsVistaOrNewer => Environment.OSVersion.Version.Major >= 6;

        public static bool IsXPWithSP3 =>
            Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 1 && Environment.OSVersion.ServicePack == "Service Pack 3";

        /// <summary>
        /// Only major and minor are compared, since the reported OS version
        /// carries a build number.
        /// </summary>
        public static bool IsXp32 => Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 1;

        public static bool IsXp64 => Environment.OSVersion.Version.Major == 5 && Environment.OSVersion.Version.Minor == 2;
    }
}
