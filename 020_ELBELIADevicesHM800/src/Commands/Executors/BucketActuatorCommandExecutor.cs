namespace ELBELIA.Devices.HM800.Commands.Executors
{
    using System;
    using System.Globalization;

    using ELBELIA.Devices.Commands;
    using Modules.Actuators;
    
    /// <summary>
    /// Bucket actuator commands executors
    /// </summary>
    public class BucketActuatorCommandExecutor : ActuatorCommandExecutor, IGateActuatorCommandExecutor
    {
        #region Properties
        
        /// <summary>
        /// Gets/sets the bucket actuator.
        /// </summary>
        protected GateActuator BucketActuator { get; private set; }
        
        /// <summary>
        /// Gets the set of commands that can be executed on an actuator.
        /// </summary>
        /// <value>
        /// An object of type <see cref="IActuatorCommands"/> that encapsulates the set of commands
        /// that can be executed on an actuator.
        /// </value>
        protected internal IActuatorCommands Commands { get; private set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Instantiates an instance using the specified arguments.
        /// </summary>
        /// <param name="commands">
        /// The <see cref="IActuatorCommands"/> object encapsulating the command set to use.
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
        public BucketActuatorCommandExecutor(IActuatorCommands commands, byte moduleAddress, string moduleName, IDeviceLogger logger)
            : base(moduleAddress, moduleName, logger)
        {
            // The base constructor has already checked address, name and logger.
            if (commands == null)
            {
                throw new ArgumentNullException(nameof(commands));
            }

            this.Commands = commands;

            // The lambda reads BucketActuator only when a Pulse fails, so SetActuator must have
            // been called by then or the transform throws.
            this.RegisterExceptionTransform(
                (int)ActuatorCommandKey.Pulse,
                innerException => new HM800CommandFailedException(string.Format(CultureInfo.InvariantCulture, Devices.Properties.Resource.ActuatorCloseFailureFormat, this.BucketActuator.Name), innerException));
        }
        #endregion

        #region Methods
        /// <summary>
        /// Closes the actuator.
        /// </summary>
        /// <param name="actuatorNumber">
        /// The actuator Number.
        /// </param>
        /// <param name="actuatorType">
        /// The actuator Type.
        /// </param>
        /// <param name="transitionTime">
        /// The transition Time.
        /// </param>
        /// <param name="limitSwitchEnabled">
        /// The limit Switch Enabled.
        /// </param>
        /// <returns>
        /// The command execution state of this command
        /// </returns>
        public CommandExecutionState Close(
            int actuatorNumber,
            ActuatorType actuatorType,
            int transitionTime,
            bool limitSwitchEnabled)
        {
            return this.Commands.CloseActuator(actuatorNumber, actuatorType, transitionTime, limitSwitchEnabled);
        }

        /// <summary>
        /// The open actuator, opens the actuator connected to the HM800.
        /// </summary>
        /// <param name="actuatorNumber">
        /// The actuator number
        /// </param>
        /// <param name="actuatorType">
        /// The actuator type
        /// </param>
        /// <param name="transitionTime">
        /// The transition time
        /// </param>
        /// <param name="limitSwitchEnabled">
        /// Flag determining if the limit switch behavior should be enabled or disabled
        /// </param>
        /// <returns>
        /// An object of type <see cref="CommandExecutionState"/> into which information about the state of the
        /// command is placed as the command progresses
        /// </returns>
        public CommandExecutionState Open(int actuatorNumber, ActuatorType actuatorType, int transitionTime, bool limitSwitchEnabled)
        {
            return this.Commands.OpenActuator(actuatorNumber, actuatorType, transitionTime, limitSwitchEnabled);
        }

        /// <summary>
        /// Pulses the gate actuator in modes.
        /// </summary>
        /// <param name="actuatorNumber"> The actuator number.</param>
        /// <param name="drive"> The drive time.</param>
        /// <param name="end"> The end time.</param>
        /// <param name="transitionTime"> The transition time.</param>
        /// <param name="callback">The delegate to call when the pulse operation completes, fails or times out.</param>
        /// <returns>An object of type <see cref="IDeviceCommandResult"/> into which information about the state of the command is placed as the command progresses.</returns>
        public IDeviceCommandResult Pulse(
            int actuatorNumber,
            int drive,
            int end,
            int transitionTime,
            DeviceCommandCallback callback)
        {
            // Lock for pulses, to prevent concurrent pulses from manipulating the gate sequence state
            var exception = this.BucketActuator.LockPulse();
            // A non null exception means another pulse holds the gate lock; it is reported through
            // the callback and nothing is sent.
            if (exception != null)
            {
                var result = new DeviceCommandResult((int)ActuatorCommandKey.Pulse);
                this.CommandProcessor.ProcessImmediateFailure((int)ActuatorCommandKey.Pulse, result, callback, exception, !this.InDiagnosticMode, !this.InDiagnosticMode);
                return result;
            }

            // Requires SetActuator first; LockPulse above would throw on a null BucketActuator.
            var toReturn = this.ExecuteCommand(
                (int)ActuatorCommandKey.Pulse,
                callback,
                () => this.Commands.PulseActuator(actuatorNumber, drive, end, transitionTime));

            // Unlock pulse if failed to be executed. Pulse completion are unlocked in the send of the GateSequence that terminates the command
            if (toReturn.CompletedSynchronously)
            {
                // Leaving the lock held here would block every later pulse, since no gate sequence
                // will finish a command that never started.
                this.BucketActuator.UnlockPulse();
            }

            return toReturn;
        }

        /// <summary>
        /// Sets a reference to the gate actuator.
        /// This is only intended for target usage, where the actuator associated with an executor cannot be known ahead of time.
        /// </summary>
        /// <param name="bucketActuator">Set the gate actuator associated with this executor</param>
        public void SetActuator(GateActuator bucketActuator)
        {
            // BucketActuator has no other setter, so this is the only way to give Pulse its
            // actuator.
            if (bucketActuator == null)
            {
                throw new ArgumentNullException(nameof(bucketActuator));
            }

            this.BucketActuator = bucketActuator;
        }
        #endregion
    }
}
