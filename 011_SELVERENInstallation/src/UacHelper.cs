/*
 * Reports whether the process needs elevation. RequiresUac is true only on an NT-platform OS with
 * major version 6 or higher when the current Windows identity is not in the built-in
 * Administrators role.
 */
using System;
using System.Security.Principal;

namespace SELVEREN.Installation
{
    public class UacHelper
    {
        public static bool RequiresUac
        {
            get { return IsWinVistaOrHigher() && !IsAdministrator(); }
        }

        public static bool IsAdministrator()
        {
            try
            {
                var identity = WindowsIdentity.GetCurrent();
                if (identity != null)
                {
                    var principal = new WindowsPrincipal(identity);
                    return principal.IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch (Exception)
            {
                // Any failure to read the identity or its role counts as not administrator, so
                // RequiresUac leans toward true on version 6 or later.
                return false;
            }

            return false;
        }

        public static bool IsWinVistaOrHigher()
        {
            var os = Environment.OSVersion;
            // Major version 6 or above passes, so 6.1 and 10.0 both count while 5.1 does not.
            return (os.Platform == PlatformID.Win32NT) && !(os.Version.Major < 6);
        }
    }
}
