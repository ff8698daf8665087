namespace ELBELIA.Devices.HM800.Commands.Executors
{
    using System;
    using System.Resources;

    using ELBELIA.Devices.Commands;

    /// <summary>
    /// Instantiates a new CAN command executor
    /// </summary>
    public class CANConverterCommandExecutor : ModuleCommandExecutor
    {
        /// <summary>
        /// Instantiates an instance using the specified arguments.
        /// </summary>
        /// <param name="canConverterCommands">The <see cref="ICANConverterCommands"/> object encapsulating the command set to use.</param>
        /// <param name="moduleAddress">Specifies the module address in the range 2 - 31 to use when sending commands</param>
        /// <param name="moduleName">Specifies teh name of the module.</param>
        /// <param name="logger">The object used to log information about things that happen in the executor.</param>
        /// <exception cref="ArgumentOutOfRangeException">This exception is thrown if the moduleAddress is not valid.</exception>
        public CANConverterCommandExecutor(
            ICANConverterCommands canConverterCommands,
            byte moduleAddress,
            string moduleName,
            IDeviceLogger logger)
            : base(moduleAddress, moduleName, logger)
        {
            // No null check here, unlike the other executors; a null surfaces only when a command
            // lambda runs.
            this.CANConverterCommands = canConverterCommands;
            // This transform drops the original exception, so only the resource message reaches
            // the caller.
            this.RegisterExceptionTransform(
                (int)CANConverterCommandKey.GetFifoStatus,
                ex => new HM800CommandFailedException(Devices.Properties.Resource.CANModuleErrorGetFifo));
            this.RegisterExceptionTransform(
                (int)CANConverterCommandKey.ResetFifo,
                exception => new HM800CommandFailedException(Devices.Properties.Resource.CANModuleErrorResetFifo, exception));
        }
        #region Properties
        /// <summary>
        /// Gets the set of commands that can be executed on the converter.
        /// </summary>
        /// <value>
        /// An object of type <see cref="ICANConverterCommands"/> that encapsulates the set of commands
        /// that can be executed on the converter.
        /// </value>
        protected internal ICANConverterCommands CANConverterCommands { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// The reset CAN fifo.
        /// </summary>
        /// <param name="callback">The Callback.</param>
        /// <returns>The device command result.</returns>
        public IDeviceCommandResult ResetFifo(DeviceCommandCallback callback)
        {
            return this.ExecuteCommand(
                (int)CANConverterCommandKey.ResetFifo,
                callback,
                () => this.CANConverterCommands.ResetFifo());
        }

        /// <summary>
        /// The retrieve CAN Fifo status.
        /// </summary>
        /// <param name="callback">The Callback.</param>
        /// <returns>The device command result.</returns>
        public IDeviceCommandResult RetrieveFifoStatus(DeviceCommandCallback callback)
        {
            return this.ExecuteCommand(
                (int) CANConverterCommandKey.GetFifoStatus,
                callback,
                () => this.CANConverterCommands.GetFifoStatus());
        }
        #endregion
    }
}
