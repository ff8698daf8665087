/*
 * Maps each device BuildType onto the coarser FirmwareReleaseType. Debug and NonRelease both
 * become NonRelease, and BetaTest and ReleaseCandidate both become BetaTest.
 */
using ELBELIA.Devices.Firmware;

namespace ELBELIA.Devices.HM800.Modules
{
    public static class BuildTypeExtensions
    {
        public static FirmwareReleaseType ToReleaseType(this BuildType buildType)
        {
            switch (buildType)
            {
                case BuildType.ReleaseToManufacturing:
                    return FirmwareReleaseType.ReleaseToManufacturing;
                case BuildType.Debug:
                case BuildType.NonRelease:
                    return FirmwareReleaseType.NonRelease;
                case BuildType.AlphaTest:
                    return FirmwareReleaseType.AlphaTest;
                case BuildType.BetaTest:
                case BuildType.ReleaseCandidate:
                    return FirmwareReleaseType.BetaTest;
                // Any other value, including a cast integer outside the enum, maps to None.
                default:
                    return FirmwareReleaseType.None;
            }
        }
    }
}
