namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// The configuration mode to use when performing a configuration.
    /// </summary>
    public enum ModuleConfigurationMode
    {
        /// <summary>
        /// Left door mounted (zero-7).
        /// </summary>
        Left,

        /// <summary>
        /// Right door mounted (zero-7).
        /// </summary>
        Right,

        /// <summary>
        /// Mode is unknown
        /// </summary>
        Unknown
    }
}
