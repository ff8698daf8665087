/*
 * Guards actuator open, close and cycle commands for one module with the actuator's own locks
 * before they run through the inherited ExecuteCommand. Each command method first asks the
 * actuator for a lock. A non-null return is an exception: the command is then not executed, and
 * that exception is reported through CommandProcessor.ProcessImmediateFailure on a fresh result.
 * The exception transforms, Open, Close and CycleOpen all dereference _actuator, which stays null
 * until SetActuator is called.
 */
using System;
using System.Globalization;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.Modules.Actuators;

namespace ELBELIA.Devices.HM800.Commands.Executors
{
	public class ActuatorCommandExecutor : ModuleCommandExecutor
	{
		private Actuator _actuator;

		public ActuatorCommandExecutor(byte moduleAddress, string moduleName, IDeviceLogger logger) : base(moduleAddress, moduleName, logger)
		{
			// Each transform wraps the command's inner failure in an HM800CommandFailedException
			// that names the actuator. The lambda reads _actuator when the failure is transformed,
			// not here, so the name comes from whichever actuator is set at that time.
			RegisterExceptionTransform(Commands.Common.CloseActuator,
				innerException => new HM800CommandFailedException(string.Format(CultureInfo.InvariantCulture, Devices.Properties.Resource.ActuatorCloseFailureFormat,
					_actuator.DisplayName), innerException));

			RegisterExceptionTransform(Commands.Common.OpenActuator,
				innerException => new HM800CommandFailedException(string.Format(CultureInfo.InvariantCulture, Devices.Properties.Resource.ActuatorOpenFailureFormat,
					_actuator.DisplayName), innerException));

			RegisterExceptionTransform(Commands.Common.CycleActuator,
				innerException => new HM800CommandFailedException(string.Format(CultureInfo.InvariantCulture, Devices.Properties.Resource.ActuatorCycleFailureFormat,
					_actuator.DisplayName), innerException));
		}

		public IDeviceCommandResult Close(Func<CommandExecutionState> closeCommand, DeviceCommandCallback callback)
		{
			// A non-null return means the actuator refused the lock, and the returned value
			// becomes the failure cause.
			var isLocked = _actuator.LockPendingActuation(ActuationType.Close);
			if (isLocked != null)
			{
				DeviceCommandResult deviceCommand_result = new DeviceCommandResult(Commands.Common.CloseActuator);

				// Both trailing flags are true outside diagnostic mode and false inside it.
				CommandProcessor.ProcessImmediateFailure(Commands.Common.CloseActuator, deviceCommand_result, callback, isLocked, !InDiagnosticMode, !InDiagnosticMode);

				return deviceCommand_result;
			}

			var result = ExecuteCommand(Commands.Common.CloseActuator, callback, closeCommand);
			
			// Only a synchronous completion releases the pending lock here; a command still
			// running keeps the lock after this method returns.
			if (result.CompletedSynchronously)
			{
				_actuator.UnlockPendingActuation();
			}
			return result;
		}

		public IDeviceCommandResult CycleOpen(Func<CommandExecutionState> openCommand, DeviceCommandCallback callback)
		{
			// Cycle uses the separate cycle lock, and nothing in this method unlocks it, even on
			// synchronous completion.
			var isLocked = _actuator.LockCycleActuation(ActuationType.Open);
			if (isLocked != null)
			{
				DeviceCommandResult deviceCommand_result = new DeviceCommandResult(Commands.Common.CycleActuator);

				CommandProcessor.ProcessImmediateFailure(Commands.Common.CycleActuator, deviceCommand_result, callback, isLocked, !InDiagnosticMode, !InDiagnosticMode);

				return deviceCommand_result;
			}

			return ExecuteCommand(Commands.Common.CycleActuator, callback, openCommand);
		}

		public IDeviceCommandResult Open(Func<CommandExecutionState> openCommand, DeviceCommandCallback callback)
		{
			var isLocked = _actuator.LockPendingActuation(ActuationType.Open);
			if (isLocked != null)
			{
				DeviceCommandResult deviceCommand_result = new DeviceCommandResult(Commands.Common.OpenActuator);

				CommandProcessor.ProcessImmediateFailure(Commands.Common.OpenActuator, deviceCommand_result, callback, isLocked, !InDiagnosticMode, !InDiagnosticMode);

				return deviceCommand_result;
			}

			var result = ExecuteCommand(Commands.Common.OpenActuator, callback, openCommand);
			
			if (result.CompletedSynchronously)
			{
				_actuator.UnlockPendingActuation();
			}
			return result;
		}

		public void SetActuator(Actuator actuator)
		{
			// A null actuator is rejected, so a previously set actuator stays in place when this
			// throws.
			_actuator = actuator ?? throw new ArgumentNullException(nameof(actuator));
		}
	}

}
