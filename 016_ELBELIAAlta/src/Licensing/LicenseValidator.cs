using DorneBex.Licensing.Model;

namespace ELBELIA.Alta.Licensing;

/// <summary>
/// Checks a version against the highest version the selected licence supports.
/// </summary>
public static class LicenseValidator
{
    /// <summary>
    /// True when the licence names a maximum version and the given major version is not above it.
    /// </summary>
    public static bool LicenseSupportsVersion(Version? version, LicenseAssignment? license)
    {
        string? maxVersion = license?.LicenseToken?.GetApplicationSpecificData<MelbevoSpecificData>()?.ApplicationMaxVersion;
        return version is not null
               && Version.TryParse(maxVersion, out Version? max)
               && version.Major <= max.Major;
    }

    public static bool LicenseSupportsVersion(string? version, LicenseAssignment? license)
    {
        return Version.TryParse(version, out Version? parsed) && LicenseSupportsVersion(parsed, license);
    }
}
