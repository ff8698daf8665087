namespace ELBELIA.Plugins
{
    /// <summary>
    /// Defines the items that can be returned from <see cref="IObservationWedge.WedgeData"/>.
    /// </summary>
    public enum WedgeAction
    {
        /// <summary>
        /// No logic suggested.
        /// </summary>
        None,

        /// <summary>
        /// Uses existing training.
        /// </summary>
        Auto,

        /// <summary>
        /// Uses manual training.
        /// </summary>
        Manual
    }
}
