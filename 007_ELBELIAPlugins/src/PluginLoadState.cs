namespace ELBELIA.Plugins
{
    /// <summary>
    /// Defines how loading state caching works for fetching plugin device interfaces.
    /// </summary>
    public enum PluginLoadState
    {
        /// <summary>
        /// Defines that the plugin has not been loaded yet.
        /// </summary>
        NotLoaded,

        /// <summary>
        /// Defines that the plugin could not be loaded due to some failure.
        /// </summary>
        Failure,

        /// <summary>
        /// Defines that the plugin has been loaded.
        /// </summary>
        Loaded,

        /// <summary>
        /// Obsolete.
        /// </summary>
        [System.Obsolete]
        NeedsToActivate,

        /// <summary>
        /// Defines that the plugin has been disposed.
        /// </summary>
        Disposed,

        Failed = Failure,
        Valid = Loaded,
        ActivationRequired = NeedsToActivate
    }
}
