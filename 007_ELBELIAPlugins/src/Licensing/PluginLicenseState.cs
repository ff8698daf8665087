namespace ELBELIA.Alta.Plugins.Licensing
{
    /// <summary>
    /// Whether the signed-in licence covers a plugin.
    /// </summary>
    public enum PluginLicenseState
    {
        Inactive,
        Active
    }
}
