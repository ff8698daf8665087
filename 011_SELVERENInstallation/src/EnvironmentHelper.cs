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
            Environment.OSVersion.Version == new Version(5, 1) && Environment.OSVersion.ServicePack == "3";

        /// <summary>
        /// Version equality needs build and revision to be undefined as well, so an OS version that
        /// carries a build number does not match.
        /// </summary>
        public static bool IsXp32 => Environment.OSVersion.Version == new Version(5, 1);

        public static bool IsXp64 => Environment.OSVersion.Version == new Version(5, 2);
    }
}
