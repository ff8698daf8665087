/*
 * Picks the current licensing platform from the active license provision, and falls back to a
 * fixed default otherwise.
 */
using JS.Common.Licensing;
using ELBELIA.Plugins;
using Platform = DorneBex.Licensing.Platform;

namespace ELBELIA.Alta.Managers
{
    public sealed class MelbevoLicenseManager : LicenseManager
    {
        public override Platform GetCurrentPlatform()
        {
            if (LicenseProviders != null)
            {
                var provision = GetActiveLicenseProvision();

                if (provision != null)
                    return (Platform)provision.LicensePlatform;
            }

            // Reached when providers are null or no provision is active.
            return MelbevoPlatform.MelbevoNoteTaking;
        }
    }
}
