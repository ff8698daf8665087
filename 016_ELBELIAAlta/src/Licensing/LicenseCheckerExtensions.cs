using DorneBex.WebApi.Shared.Models.Enums;

namespace ELBELIA.Alta.Licensing;

public static class LicenseCheckerExtensions
{
    /// <summary>
    /// A harvest needs the primary licence.
    /// </summary>
    public static Task<LicenseCheck> CheckHarvestLicense(this ILicenseChecker licenseChecker)
    {
        return licenseChecker.CheckLicense("A valid license is required to start a harvest.", [LicenseScope.PrimaryLicense]);
    }
}
