using DorneBex.Licensing.Model.Interfaces;

namespace ELBELIA.Alta;

/// <summary>
/// The "LicensingSettings" section of the app settings: where the licensing API is and which product is licensed.
/// </summary>
public class LicensingSettings : ILicensingSettings
{
    public string PrimaryProduct { get; set; } = string.Empty;

    public string LicensingApiUrl { get; set; } = string.Empty;
}
