/*
 * Turns a file-name pattern into one resource file path for a gateway device. It searches the
 * device's Resources folder, then the shared HM800 Resources/Videos folder, then HM800 Resources,
 * and returns the first match or null.
 */
using System.IO;
using System.Linq;

namespace ELBELIA.Devices.VCG.Calibration
{
    public static class DeviceResources
    {
        public static string FindResourceFile(this IH2GrainGage gateway, string searchString)
        {
            var files = Directory.GetFiles(Path.Combine(gateway.DeviceRoot, "Resources"), searchString);
            if (files.Length > 0)
            {
                return files.First();
            }

            files = Directory.GetFiles(Path.GetFullPath(Path.Combine(gateway.DeviceRoot, "..", "..", "HM800", "Resources", "Videos")), searchString);
            if (files.Length > 0)
            {
                return files.First();
            }

            files = Directory.GetFiles(Path.GetFullPath(Path.Combine(gateway.DeviceRoot, "..", "..", "HM800", "Resources")), searchString);
            if (files.Length > 0)
            {
                return files.First();
            }

            // With no match, an exact name is retried once as *name*. That wrapped pattern
            // contains a wildcard, so the recursion stops there.
            if (!searchString.Contains("*"))
            {
                return FindResourceFile(gateway, "*" + searchString + "*");
            }

            return null;
        }
    }
}
