namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Denotes the configuration of a Tilt Deck HM800.
    /// </summary>
    public enum ModuleConfigurationType
    {
        /// <summary>
        /// Corresponds to High Cap - Tilt Deck.
        /// </summary>
        HighCap,

        /// <summary>
        /// Corresponds to High Cap BDS - Tilt Deck.
        /// </summary>
        HighCapBds,

        /// <summary>
        /// Corresponds to Dual H2.
        /// </summary>
        H2
    }
}
