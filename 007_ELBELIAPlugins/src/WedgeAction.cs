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
        Manual,

        /// <summary>
        /// The wedge took the entry as its input source; wedges later in the order are not asked.
        /// </summary>
        ModifyInputSource
    }
}
