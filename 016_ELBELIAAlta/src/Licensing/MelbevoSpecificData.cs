namespace ELBELIA.Alta.Licensing;

/// <summary>
/// The Melbevo part of a licence token's application-specific data.
/// </summary>
public class MelbevoSpecificData
{
    /// <summary>
    /// Codes of the plugins the licence covers; an entry contains the plugin's token.
    /// </summary>
    public string[]? LicensedPluginCodes { get; set; }

    /// <summary>
    /// Highest application version the licence supports, as "major.minor".
    /// </summary>
    public string? ApplicationMaxVersion { get; set; }
}
