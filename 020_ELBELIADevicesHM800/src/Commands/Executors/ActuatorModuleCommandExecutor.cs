/*
 * Exposes an actuator module's mode and settings commands, each run through the inherited
 * ExecuteCommand under its own command key, with the work deferred in a lambda over
 * IActuatorCommands. StoreSettings converts the caller's ActuatorSettings into the native
 * ActuatorTimerSettings for four actuators, narrowing each time to short and packing the type and
 * two limit-switch flags into one byte. The completion and failure overrides track keys in
 * _pendingKeys. Whenever a tracked key finishes and the list becomes empty, they complete both the
 * store and retrieve settings commands on the CommandProcessor, whether that last key succeeded or
 * failed.
 */
using System.Collections.Generic;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;

namespace ELBELIA.Devices.HM800.Commands.Executors
{
	public class ActuatorModuleCommandExecutor : KernelCommandExecutor
	{
		/// <summary>
		/// Outstanding settings-related command keys. List.Remove drops only the first match, so a
		/// key present twice must finish twice before the list can empty.
		/// </summary>
		private readonly System.Collections.Generic.List<int> _pendingKeys = new System.Collections.Generic.List<int>();

		public ActuatorModuleCommandExecutor(IActuatorCommands commands, IKernelCommands kernelCommands, byte moduleAddress,
			string moduleName, IDeviceLogger logger) : base(kernelCommands, moduleAddress, moduleName, logger)
		{
			// Fails at construction so no command lambda can later run against a null
			// IActuatorCommands.
			if (commands == null)
			{
				throw new System.ArgumentNullException("commands");
			}

			ActuatorCommands = commands;
		}

		protected internal IActuatorCommands ActuatorCommands { get; private set; }

		#region Mode
		public IDeviceCommandResult GetMode()
		{
			// GetMode passes no callback, so its outcome is only available through the returned
			// result.
			return ExecuteCommand(Commands.Diagnostic.GetMode, null, () => { return ActuatorCommands.GetMode(); });
		}

		public IDeviceCommandResult SetMode(DeviceCommandCallback callback, ActuatorModuleMode mode)
		{
			return ExecuteCommand(Commands.Diagnostic.SetMode, callback, () => { return ActuatorCommands.SetMode(mode); });
		}
		#endregion
		#region Settings
		public IDeviceCommandResult RetrieveSettings(DeviceCommandCallback callback)
		{
			return ExecuteCommand(Commands.Common.RetrieveActuatorSettings, callback, () => { return ActuatorCommands.RetrieveSettings(); });
		}

		public IDeviceCommandResult StoreSettings(DeviceCommandCallback callback, ActuatorSettings settings)
		{
			// The native block is built eagerly, before ExecuteCommand, and the lambda captures
			// it. Each time is cast to short, so values outside −32768 to 32767 do not survive the
			// conversion intact.
			ActuatorTimerSettings nativeSettings = new ActuatorTimerSettings
			{
				Act1CloseTrans = (short)settings.Actuator1CloseTransitionTime,
				Act1OpenState = (short)settings.Actuator1OpenStateTime,
				Act1OpenTrans = (short)settings.Actuator1OpenTransitionTime,
				Act1TypeAndLimitSwitch = CombineActuatorTypeAndSwitches(settings.Actuator1Type, settings.Actuator1LimitSwitchOnOpen, settings.Actuator1LimitSwitchOnClose),
				Act2CloseTrans = (short)settings.Actuator2CloseTransitionTime,
				Act2OpenState = (short)settings.Actuator2OpenStateTime,
				Act2OpenTrans = (short)settings.Actuator2OpenTransitionTime,
				Act2TypeAndLimitSwitch = CombineActuatorTypeAndSwitches(settings.Actuator2Type, settings.Actuator2LimitSwitchOnOpen, settings.Actuator2LimitSwitchOnClose),
				Act3CloseTrans = (short)settings.Actuator3CloseTransitionTime,
				Act3OpenState = (short)settings.Actuator3OpenStateTime,
				Act3OpenTrans = (short)settings.Actuator3OpenTransitionTime,
				Act3TypeAndLimitSwitch = CombineActuatorTypeAndSwitches(settings.Actuator3Type, settings.Actuator3LimitSwitchOnOpen, settings.Actuator3LimitSwitchOnClose),
				Act4CloseTrans = (short)settings.Actuator4CloseTransitionTime,
				Act4OpenState = (short)settings.Actuator4OpenStateTime,
				Act4OpenTrans = (short)settings.Actuator4OpenTransitionTime,
				Act4TypeAndLimitSwitch = CombineActuatorTypeAndSwitches(settings.Actuator4Type, settings.Actuator4LimitSwitchOnOpen, settings.Actuator4LimitSwitchOnClose)
			};

			return ExecuteCommand(Commands.Common.StoreActuatorSettings, callback, () => { return ActuatorCommands.StoreSettings(nativeSettings); });
		}

		/// <summary>
		/// Starts from the type's byte value, then applies SetBit twice. The open-side flag goes to
		/// the ActuatorFeatures.LimitSwitchOnAction position, and the close-side flag goes to the
		/// LimitSwitchOnMotion position.
		/// </summary>
		public static byte CombineActuatorTypeAndSwitches(Modules.Actuators.ActuatorType type, bool limitSwitchOnOpen, bool limitSwitchOnClose)
		{
			return ((byte)type).SetBit((int)ActuatorFeatures.LimitSwitchOnAction, limitSwitchOnOpen)
				.SetBit((int)ActuatorFeatures.LimitSwitchOnMotion, limitSwitchOnClose);
		}

		#endregion

		#region Error Handling

		protected override void WhenCommandCompletes(object sender, CompletedCommandEventArgs<int> e)
		{
			base.WhenCommandCompletes(sender, e);
			// The base handling runs first. The count is only checked when this key was actually
			// tracked, so completions of unrelated commands never complete the settings commands.
			if (this._pendingKeys.Remove(e.CommandKey) && this._pendingKeys.Count == 0)
			{
				CommandProcessor.CompleteCommand(Commands.Common.StoreActuatorSettings);
				CommandProcessor.CompleteCommand(Commands.Common.RetrieveActuatorSettings);
			}

		}

		protected override void WhenCommandFails(object sender, CommandFailedEventArgs<int> e)
		{
			base.WhenCommandFails(sender, e);
			if (this._pendingKeys.Remove(e.CommandKey))
			{
				// The key is logged as two hex digits; for example, key 203 prints as CB. When the
				// event has no message, the exception object is logged instead.
				Logger.WarnFormatted("An actuators settings command with key {0:X2} failed because: {1}", e.CommandKey, (object)e.Message ?? e.Exception);

				// A failed last key still completes both settings commands, so callers waiting on
				// them are released even on failure.
				if (this._pendingKeys.Count == 0)
				{
					CommandProcessor.CompleteCommand(Commands.Common.StoreActuatorSettings);
					CommandProcessor.CompleteCommand(Commands.Common.RetrieveActuatorSettings);
				}
			}
		}

		#endregion
	}
}
