namespace ELBELIA.Devices.HM800.Commands
{
    /// <summary>
    /// Defines the actuator commandIds used by <see cref="IActuatorCommands"/>
    /// </summary>
    public static class ActuatorCommandIds
    {
        #region Operational Commands
        /// <summary>
        /// Controls the actuator
        /// </summary>
        public const byte ControlActuator = 0x7F;
        #endregion

        #region Informational Commands
        /// <summary>
        /// Gets the actuator status
        /// </summary>
        public const byte GetActuatorStatus = 0x7E;
        /// <summary>
        /// Returns the limit switch state from the moduel
        /// </summary>
        public const byte TrippedLimitSwitch = 0x7C;
        #endregion

        /// <summary>
        /// The command to send
        /// </summary>
        public const byte ControlCmdId = 0x76;
        /// <summary>
        /// The command to send
        /// </summary>
        public const byte SetModeControlByte = 0x07;
        /// <summary>
        /// The command to send
        /// </summary>
        public const byte GetModeControlByte = 0x08;

        #region Data Commands
        /// <summary>
        /// Command byte for retrieving the settings from the device.
        /// </summary>
        public const byte RetrieveSettings = 0x78;

        /// <summary>
        /// Command byte for storing the settings in the device.
        /// </summary>
        public const byte StoreSettings = 0x77;

        /// <summary>
        /// <see cref="StoreSettings"/> control byte.
        /// </summary>
        public const byte ActuatorStoreSettingsControl = 0x00;

        /// <summary>
        /// <see cref="RetrieveSettings"/> control byte.
        /// </summary>
        public const byte ActuatorRetrieveSettingsControl = 0x00;
        #endregion
    }
}
