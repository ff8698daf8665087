/*
 * Parses the module's reply to the retrieve-settings request and copies the values into the four
 * actuators of the ActuatorModule. A reply whose first byte is 0 carries twelve 16-bit times,
 * three per actuator, then one flag-and-type byte per actuator. Parse returns false for a null or
 * empty buffer, for any other first byte and for a buffer too short for the layout. The command is
 * finalized after a successful parse and also from HandleError, so a failed exchange still ends
 * the pending Actuator_RetrieveSettings command.
 */
namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    using System;

    using ELBELIA.Devices.HM800.Modules;
    using ELBELIA.Devices.HM800.Modules.Actuators;

    /// <summary>
    ///     Handler for reading back the current Actuator Settings.
    /// </summary>
    public class ActuatorRetrieveSettingsCommandHandler : ModuleCommandReplyHandler<ActuatorModule>
    {
        #region Constructor

        /// <summary>
        /// The module passed here is the one whose Actuator1 to Actuator4 receive every parsed
        /// value through Module.
        /// </summary>
        public ActuatorRetrieveSettingsCommandHandler(ActuatorModule module)
            : base(module)
        {
        }

        #endregion

        #region Overrides of ModuleCommandReplyHandler<ActuatorModule>

        /// <summary>
        ///     On error, finalize the command as if it were successful.
        /// </summary>
        public override bool HandleError(
            Exception error,
            IModuleCommandFinalizer commandFinalizer)
        {
            // Finalizing here ends the pending retrieve command although no settings arrived, so
            // the actuators keep the values they already had.
            commandFinalizer.Finalize(ModuleCommands.Actuator_RetrieveSettings);
            return false;
        }

        /// <summary>
        /// Parses the reply carrying the settings of the module's actuators.
        /// </summary>
        /// <param name="unsolicited">settings update sent by the module on its own</param>
        public override bool Parse(
            bool unsolicited,
            byte[] data,
            IModuleCommandFinalizer commandFinalizer)
        {
            // A null or empty buffer has no setting id, so it is rejected before data[0] is read,
            // which would otherwise throw.
            if (data == null || data.Length < 1)
            {
                return false;
            }

            // The first byte selects the kind of settings block; only id 0 is handled, and every
            // other id makes Parse return false without finalizing.
            var actuatorSettingId = data[0];

            // LOAD SETTINGS RESPONSE
            if (actuatorSettingId == 0)
            {
                // Thirty bytes are needed because the highest offset read below is 29: the id at
                // 0, offset 1 not read, twelve Int16 values at 2 to 25 and four flag bytes at 26
                // to 29. If validation fails, Parse returns false before any actuator is touched.
                if (!ValidateDataMinimumLength(data, 30, commandFinalizer))
                    return false;

                // Actuator 1
                Module.Actuator1.TrySetPropertyValue(
                    GateActuator.OpenTransitionTimePropertyName,
                    Convert.ToInt32(BitConverter.ToInt16(data, 2)),
                    true);
                // Each Int16 is read by BitConverter in the platform's byte order and widened to
                // int; on a little-endian host the bytes 0xE8 0x03 give 1000, which GateActuator
                // holds as milliseconds.
                Module.Actuator1.TrySetPropertyValue(
                    Actuator.OpenStateTimePropertyName,
                    Convert.ToInt32(BitConverter.ToInt16(data, 4)));
                Module.Actuator1.TrySetPropertyValue(
                    GateActuator.CloseTransitionTimePropertyName,
                    Convert.ToInt32(BitConverter.ToInt16(data, 6)));

                // Actuator 2
                Module.Actuator2.TrySetPropertyValue(
                    GateActuator.OpenTransitionTimePropertyName,
                    Convert.ToInt32(BitConverter.ToInt16(data, 8)));
                // Actuator n reads offsets 2+6(n-1), 4+6(n-1) and 6+6(n-1) for open transition,
                // open state and close transition, so actuator 2 starts at 8 and actuator 4 ends
                // at 24.
                Module.Actuator2.TrySetPropertyValue(
                    Actuator.OpenStateTimePropertyName,
                    Convert.ToInt32(BitConverter.ToInt16(data, 10)));
                Module.Actuator2.TrySetPropertyValue(
                    GateActuator.CloseTransitionTimePropertyName,
                    Convert.ToInt32(BitConverter.ToInt16(data, 12)));

                // Actuator 3
                Module.Actuator3.TrySetPropertyValue(
                    GateActuator.OpenTransitionTimePropertyName,
                    Convert.ToInt32(BitConverter.ToInt16(data, 14)));
                Module.Actuator3.TrySetPropertyValue(
                    Actuator.OpenStateTimePropertyName,
                    Convert.ToInt32(BitConverter.ToInt16(data, 16)));
                Module.Actuator3.TrySetPropertyValue(
                    GateActuator.CloseTransitionTimePropertyName,
                    Convert.ToInt32(BitConverter.ToInt16(data, 18)));

                // Actuator 4
                Module.Actuator4.TrySetPropertyValue(
                    GateActuator.OpenTransitionTimePropertyName,
                    Convert.ToInt32(BitConverter.ToInt16(data, 20)));
                Module.Actuator4.TrySetPropertyValue(
                    Actuator.OpenStateTimePropertyName,
                    Convert.ToInt32(BitConverter.ToInt16(data, 22)));
                Module.Actuator4.TrySetPropertyValue(
                    GateActuator.CloseTransitionTimePropertyName,
                    Convert.ToInt32(BitConverter.ToInt16(data, 24)));

                // open limit switch
                Module.Actuator1.LimitSwitchOnOpen = data[26].IsBitSet(7);
                // close limit switch
                Module.Actuator1.LimitSwitchOnClose = data[26].IsBitSet(6);
                // type
                byte actuatorType = data[26].GetBits(0, 6);
                // Bits 7 and 6 of each flag byte, as tested by IsBitSet, set whether the actuator
                // uses its open and close limit switch, and the bits taken by GetBits(0, 6) give
                // its type. A type above ActuatorType.Dual is only logged: the actuator keeps its
                // previous type, while the limit switch flags have already been applied.
                if (actuatorType <= (byte)ActuatorType.Dual)
                {
                    Module.Actuator1.ActuatorType = (ActuatorType)actuatorType;
                }
                else
                {
                    Module.Logger.WarnFormatted(
                        "Invalid actuator type {0} for actuator 1",
                        actuatorType);
                }

                // Byte 27 has the same layout as byte 26, applied to actuator 2.
                Module.Actuator2.LimitSwitchOnOpen = data[27].IsBitSet(7);
                Module.Actuator2.LimitSwitchOnClose = data[27].IsBitSet(6);
                actuatorType = data[27].GetBits(0, 6);
                if (actuatorType <= (byte)ActuatorType.Dual)
                {
                    Module.Actuator2.ActuatorType = (ActuatorType)actuatorType;
                }
                else
                {
                    Module.Logger.WarnFormatted(
                        "Invalid actuator type {0} for actuator 2",
                        actuatorType);
                }

                Module.Actuator3.LimitSwitchOnOpen = data[28].IsBitSet(7);
                Module.Actuator3.LimitSwitchOnClose = data[28].IsBitSet(6);
                actuatorType = data[28].GetBits(0, 6);
                if (actuatorType <= (byte)ActuatorType.Dual)
                {
                    Module.Actuator3.ActuatorType = (ActuatorType)actuatorType;
                }
                else
                {
                    Module.Logger.WarnFormatted(
                        "Invalid actuator type {0} for actuator 3",
                        actuatorType);
                }

                // Byte 29, the last byte the length check guarantees, has the same layout and goes
                // to actuator 4.
                Module.Actuator4.LimitSwitchOnOpen = data[29].IsBitSet(7);
                Module.Actuator4.LimitSwitchOnClose = data[29].IsBitSet(6);
                actuatorType = data[29].GetBits(0, 6);
                if (actuatorType <= (byte)ActuatorType.Dual)
                {
                    Module.Actuator4.ActuatorType = (ActuatorType)actuatorType;
                }
                else
                {
                    Module.Logger.WarnFormatted(
                        "Invalid actuator type {0} for actuator 4",
                        actuatorType);
                }

                // Finalization comes only after all four actuators have been written.
                commandFinalizer.Finalize(ModuleCommands.Actuator_RetrieveSettings);
            }
            else
            {
                // Non-zero setting ids end here without the command being finalized.
                return false;
            }

            return true;
        }

        #endregion
    }
}
