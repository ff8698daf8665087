namespace ELBELIA.Devices.HM800.Commands.Executors
{
    using System;

    using ELBELIA.Devices.Commands;

    /// <summary>
    /// The base class for commands sent to BDS actuators.
    /// </summary>
    public class BDSActuatorCommandExecutor : ActuatorCommandExecutor
    {
        #region Constructors
        /// <summary>
        /// Instantiates an instance using the specified arguments.
        /// </summary>
        /// <param name="bdsCommands">
        /// The <see cref="IBDSCommands"/> object encapsulating the command set to use.
        /// </param>
        /// <param name="moduleAddress">
        /// Specifies the module address in the range 2 - 31 to use when sending commands
        /// </param>
        /// <param name="moduleName">
        /// Specifies the module name
        /// </param>
        /// <param name="logger">
        /// The object used to log information about things that happen in the
        /// executor.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// This exception is thrown if any of the arguments are set to null.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// This exception is thrown if the moduleAddress is not valid.
        /// </exception>
        public BDSActuatorCommandExecutor(
            IBDSCommands bdsCommands,
            byte moduleAddress,
            string moduleName,
            IDeviceLogger logger)
            : base(moduleAddress, moduleName, logger)
        {
            // Address, name and logger checks happen in the base constructor first.
            if (bdsCommands == null)
            {
                throw new ArgumentNullException(nameof(bdsCommands));
            }
            this.BDSCommands = bdsCommands;
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets the set of commands that can be executed on an BDS actuator.
        /// </summary>
        /// <value>
        /// An object of type <see cref="IBDSCommands"/> that encapsulates the set of commands
        /// that can be executed on an BDS actuator.
        /// </value>
        protected internal IBDSCommands BDSCommands { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// Closes the cup of the BDSA
        /// </summary>
        /// <returns>
        /// The command execution state.
        /// </returns>
        public CommandExecutionState CloseCup()
        {
            // Cup and wiper moves run synchronously with no lock, callback or exception transform,
            // so overlapping moves are not prevented here.
            return this.BDSCommands.CloseCup();
        }

        /// <summary>
        /// Extends the wiper of the BDSA
        /// </summary>
        /// <returns>
        /// The command execution state.
        /// </returns>
        public CommandExecutionState ExtendWiper()
        {
            return this.BDSCommands.ExtendWiper();
        }

        /// <summary>
        /// Opens the cup of the BDSA
        /// </summary>
        /// <returns>
        /// The command execution state.
        /// </returns>
        public CommandExecutionState OpenCup()
        {
            return this.BDSCommands.OpenCup();
        }

        /// <summary>
        /// Retracts the wiper of the BDSA
        /// </summary>
        /// <returns>
        /// The command execution state.
        /// </returns>
        public CommandExecutionState RetractWiper()
        {
            return this.BDSCommands.RetractWiper();
        }
        #endregion
    }
}
