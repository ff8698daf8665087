using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;

namespace ELBELIA.Devices.HM800.Commands
{
    /// <summary>
    /// Defines commands related to actuators
    /// </summary>
    public interface IActuatorCommands
    {
        /// <summary>
        /// Closes an actuator
        /// </summary>
        /// <param name="actuatorNumber">The actuator module number to operate upon</param>
        /// <param name="actuatorType">The <see cref="ActuatorType"/> of the <see cref="IActuatorModule"/></param>
        /// <param name="transitionTime">The amount of time to transition the actuator</param>
        /// <param name="useLimitSwitch">Determines if limit switch support is used to stop motion</param>
        /// <returns>A <see cref="CommandExecutionState"/> that identifies if the operation succeeded</returns>
        CommandExecutionState CloseActuator(int actuatorNumber, ActuatorType actuatorType, int transitionTime, bool useLimitSwitch);
        /// <summary>
        /// Opens an actuator
        /// </summary>
        /// <param name="actuatorNumber">The actuator module number to operate upon</param>
        /// <param name="actuatorType">The <see cref="ActuatorType"/> of the <see cref="IActuatorModule"/></param>
        /// <param name="transitionTime">The amount of time to transition the actuator</param>
        /// <param name="useLimitSwitch">Determines if limit switch support is used to stop motion</param>
        /// <returns>A <see cref="CommandExecutionState"/> that identifies if the operation succeeded</returns>
        CommandExecutionState OpenActuator(int actuatorNumber, ActuatorType actuatorType, int transitionTime, bool useLimitSwitch);
        /// <summary>
        /// Pulses an actuator
        /// </summary>
        /// <param name="actuatorNumber">The actuator module number to operate upon</param>
        /// <param name="drive">One of Extend, Retract, BLower, or Mode</param>
        /// <param name="end">One of Off, IdleMode, HoldRetract, HoldExtend</param>
        /// <param name="transitionTime">The amount of time to transition the actuator in 10ms increments</param>
        /// <returns>A <see cref="CommandExecutionState"/> that identifies if the operation succeeded</returns>
        CommandExecutionState PulseActuator(int actuatorNumber, int drive, int end, int transitionTime);
        /// <summary>
        /// Sets the current <see cref="ActuatorModuleMode"/> of the <see cref="IActuatorModule"/>
        /// </summary>
        /// <param name="mode">The <see cref="ActuatorModuleMode"/></param>
        /// <returns>A result that identifies if the operation succeeded</returns>
        CommandExecutionState SetMode(ActuatorModuleMode mode);
        /// <summary>
        /// Gets the current <see cref="ActuatorModuleMode"/> of the <see cref="IActuatorModule"/>
        /// </summary>
        /// <returns>A result that identifies if the operation succeeded</returns>
        CommandExecutionState GetMode();
        /// <summary>
        /// Retrieves the device settings
        /// </summary>
        /// <returns>A result that identifies if the operation succeeded</returns>
        CommandExecutionState RetrieveSettings();
        /// <summary>
        /// Stores the device settings
        /// </summary>
        /// <param name="settings">The new settings to save</param>
        /// <returns>A result that identifies if the operation succeeded</returns>
        CommandExecutionState StoreSettings(ActuatorTimerSettings settings);
    }
}
