/*
 * Holds a CAN module address, a logger and the CAN bus abstraction for derived command classes,
 * and funnels each send through one path: every Execute overload shown here wraps a
 * Can.SendCommand call in a delegate, runs it at once, and converts the integer return code into a
 * CommandExecutionState. The success code becomes Success, the pending code becomes Pending unless
 * failOnPending is set, and any other code becomes an error state built by a shared error
 * provider.
 */
using System;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.IO.Ports;

namespace ELBELIA.Devices.HM800.Commands.CAN
{
    /// <summary>
    /// Base class for CAN communication. Abstracts the underlying communication bus, conversion routines.
    /// </summary>
    public abstract class CanCommunicationCommands
    {
        /// <summary>
        /// Fixed at construction; the commandId overloads of Execute prefix it to each send, while
        /// the CanData overloads do not use it.
        /// </summary>
        private readonly byte _canAddress;
        /// <summary>
        /// Static, so one provider is shared by all instances and turns every non-success return
        /// code into an exception.
        /// </summary>
        private static readonly HM800ErrorProvider ErrorProvider = new HM800ErrorProvider();

        /// <summary>
        /// Initializes a new instance of the <see cref="CanCommunicationCommands"/> class.
        /// </summary>
        /// <param name="canAddress">Address of the can module to communicate with.</param>
        /// <param name="can">The CAN communication abstraction.</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="can"/> == null.</exception>
        protected CanCommunicationCommands(byte canAddress, ICanCommunication can, IDeviceLogger logger)
        {
            // Only the bus is checked; the logger is stored as given, so Logger may be null.
            if (can == null)
            {
                throw new ArgumentNullException(nameof(can));
            }

            Logger = logger;
            _canAddress = canAddress;
            Can = can;
        }

        /// <summary>
        /// Gets the can address of the module this instance communicates with.
        /// </summary>
        /// <value>
        /// The can address.
        /// </value>
        public byte CanAddress => _canAddress;

        /// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>
        /// The logger.
        /// </value>
        public IDeviceLogger Logger { get; protected set; }

        protected internal ICanCommunication Can { get; }

        protected internal void AddControlTranslator(CanCommandKey commandKey, IControlTranslator controlTranslator)
        {
            Can.AddControlTranslator(commandKey, controlTranslator);
        }

        /// <summary>
        /// A null commandType is passed on unchanged to SendCommand rather than replaced with a
        /// default.
        /// </summary>
        protected internal virtual CommandExecutionState Execute(CanData data, int timeout = DeviceDefines.DefaultDeviceTimeout, CanCommandType? commandType = null)
        {
            return Execute(() => Can.SendCommand(data, timeout, commandType));
        }

        protected internal virtual CommandExecutionState Execute(CanData data, CanCommandType commandType)
        {
            return Execute(() => Can.SendCommand(data, DeviceDefines.DefaultDeviceTimeout, commandType));
        }

        /// <summary>
        /// Pending is not treated as a failure on this path; use the two-argument form to make it
        /// one.
        /// </summary>
        protected internal virtual CommandExecutionState Execute(Func<int> executionFunction)
        {
            return Execute(executionFunction, false);
        }

        protected internal CommandExecutionState Execute(Func<int> executionFunction, bool failOnPending)
        {
            // The send runs synchronously on the caller's thread, and any exception it throws is
            // not caught here.
            var actualReturnValue = executionFunction();
            return GetCommandExecutionStateFromReturnValue(failOnPending, actualReturnValue);
        }

        public static CommandExecutionState GetCommandExecutionStateFromReturnValue(bool failOnPending, int commandReturnValue)
        {
            // Pending is checked before the switch, so failOnPending decides between Pending and
            // an error state built from the same code.
            if (commandReturnValue == (int)CanCommandError.PendingCommand)
            {
                return failOnPending ? new CommandExecutionState(ErrorProvider.GetExceptionFromErrorCode(commandReturnValue)) : new CommandExecutionState(CommandExecutionResult.Pending);
            }

            switch (commandReturnValue)
            {
                case DeviceDefines.SuccessExitCode:
                    return new CommandExecutionState(CommandExecutionResult.Success);
                default:
                    return new CommandExecutionState(ErrorProvider.GetExceptionFromErrorCode(commandReturnValue));
            }
        }

        /// <summary>
        /// Sends a command with no payload to this instance's CanAddress.
        /// </summary>
        protected internal virtual CommandExecutionState Execute(byte commandId, int timeout = DeviceDefines.DefaultDeviceTimeout, CanCommandType commandType = CanCommandType.Default)
        {
            return Execute(() => Can.SendCommand(CanAddress, commandId, timeout, commandType));
        }

        protected internal virtual CommandExecutionState Execute(byte commandId, byte[] data, int timeout = DeviceDefines.DefaultDeviceTimeout, CanCommandType commandType = CanCommandType.Default)
        {
            return Execute(() => Can.SendCommand(CanAddress, commandId, data, timeout, commandType));
        }
    }
}
