/*
 * Holds an immutable license result for one plugin: its manifest, whether it is active and the
 * matched scope entry. All three values are set once in the constructor. GetLicense builds these,
 * passing an empty or null scope entry when inactive.
 */
using ELBELIA.Alta.Plugins;
using ELBELIA.Alta.Plugins.Licensing;
using ELBELIA.Plugins;

namespace ELBELIA.Alta.Licensing;

/// <summary>
/// Defines low-level plugin license data.
/// </summary>
public class PluginLicense : IPluginLicense
{
    public PluginLicense(PluginManifest pluginManifest, PluginLicenseState pluginLicenseState, string scopeEntry)
    {
        PluginManifest = pluginManifest;
        PluginLicenseState = pluginLicenseState;
        ScopeEntry = scopeEntry;
    }

    /// <inheritdoc />
    public PluginManifest PluginManifest { get; }

    /// <inheritdoc />
    public PluginLicenseState PluginLicenseState { get; }

    /// <inheritdoc />
    public string ScopeEntry { get; }
}
