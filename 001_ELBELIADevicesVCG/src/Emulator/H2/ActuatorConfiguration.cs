namespace ELBELIA.Devices.VCG.Emulator.H2
{

    /// <summary>
    /// Represents collections of values loaded to a VCG actuator.
    /// </summary>
    public class ActuatorConfiguration
    {
        /// <summary>
        /// Gets or sets the actuator type.
        /// </summary>
        /// <value>
        /// The actuator type.
        /// </value>
        [Sdo(0)]
        public ActuatorType ActType { get; set; }

        /// <summary>
        /// Gets or sets the number of milliseconds to maintain the open state.
        /// </summary>
        /// <value>
        /// The number of milliseconds to maintain the open state.
        /// </value>
        [Sdo(1)]
        public int OpenStateTime { get; set; }

        /// <summary>
        /// Gets or sets the number of milliseconds the actuator requires to transition to the open state.
        /// </summary>
        /// <value>
        /// The number of milliseconds the actuator requires to transition to the open state.
        /// </value>
        [Sdo(2)]
        public int OpenTransitionTime { get; set; }

        /// <summary>
        /// Gets or sets the number of milliseconds the actuator requires to transition to the closed state.
        /// </summary>
        /// <value>
        /// The number of milliseconds the actuator requires to transition to the closed state.
        /// </value>
        [Sdo(3)]
        public int CloseTransitionTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to require a low-side sensor state of inactive when in the closed state.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the low-side sensor must be inactive when in the closed state; otherwise, <c>false</c>.
        /// </value>
        [Sdo(4)]
        public bool LsOnClose { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to require a high-side sensor state of inactive when in the open state.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the high-side sensor must be inactive when in the open state; otherwise, <c>false</c>.
        /// </value>
        [Sdo(5)]
        public bool LsOnOpen { get; set; }
    }
}
