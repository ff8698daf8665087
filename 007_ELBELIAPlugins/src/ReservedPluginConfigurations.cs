namespace ELBELIA.Plugins
{
    /// <summary>
    /// Specifies some reserved keys used for looking up certain items against the current <see cref="PluginConfiguration" />.
    /// </summary>
    public static class ReservedPluginConfigurations
    {
        /// <summary>
        /// The subgroup key.  This specifies the VPC UI Section that a plugin creates itself in.
        /// </summary>
        public const string SubGrouping = "subgroup";
    }
}
