/*
 * Handles the one-byte replies to the two reset commands of a DspTiltSettingsModule,
 * ResetChassisCalibration and ResetModuleCalibration. Both methods check the chassis command first
 * and then the module command, acting on whichever is pending. Both return false when neither is
 * pending, so another handler can take the reply. A status of 0 or 1 finalizes the command as
 * successful; a higher status becomes a DeviceCommandException, and HandleError finalizes the
 * command with it.
 */
namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    using System;
    using ELBELIA.Devices.Properties;
    using ELBELIA.Devices.HM800.Commands.Executors;
    using ELBELIA.Devices.HM800.Modules;
    /// <summary>
    /// A <see cref="ModuleCommandReplyHandler{DspModule}"/> for resetting the server tilt calibration registers back to defaults.
    /// </summary>
    internal class TiltCalibrationResetHandler : ModuleCommandReplyHandler<DspTiltSettingsModule>
    {
        public TiltCalibrationResetHandler(DspTiltSettingsModule module) : base(module)
        {
        }

        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // If both commands are pending, one call finalizes only the chassis command.
            if (commandFinalizer.HasCommand(DspTiltSettingsCommands.ResetChassisCalibration))
            {
                commandFinalizer.Finalize(DspTiltSettingsCommands.ResetChassisCalibration,
                                            commandFinalizer.TransformException(DspTiltSettingsCommands.ResetChassisCalibration, error));
                return true;
            }

            if (commandFinalizer.HasCommand(DspTiltSettingsCommands.ResetModuleCalibration))
            {
                commandFinalizer.Finalize(DspTiltSettingsCommands.ResetModuleCalibration,
                                            commandFinalizer.TransformException(DspTiltSettingsCommands.ResetModuleCalibration, error));
                return true;
            }

            return false;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            if (commandFinalizer.HasCommand(DspTiltSettingsCommands.ResetChassisCalibration))
            {
                // The reply must be exactly one byte. A wrong length still returns true, so it
                // counts as handled.
                if (!ValidateDataExactLength(data, 1, commandFinalizer))
                {
                    return true;
                }

                var status = data[0];

                // Example: status 1 finalizes successfully. Status 2 goes through HandleError,
                // which finalizes the chassis command because it is still pending.
                if (status > 1)
                {
                    var exception = new DeviceCommandException(Resource.AnalogErrorRestoreDefaultsUnknown);
                    HandleError(exception, commandFinalizer);
                }
                else
                {
                    commandFinalizer.Finalize(DspTiltSettingsCommands.ResetChassisCalibration);
                }

                return true;
            }

            // Reached only when no chassis reset is pending, and mirrors the chassis branch.
            if (commandFinalizer.HasCommand(DspTiltSettingsCommands.ResetModuleCalibration))
            {
                if (!ValidateDataExactLength(data, 1, commandFinalizer))
                {
                    return true;
                }

                var status = data[0];

                if (status > 1)
                {
                    var exception = new DeviceCommandException(Resource.AnalogErrorRestoreDefaultsUnknown);
                    HandleError(exception, commandFinalizer);
                }
                else
                {
                    commandFinalizer.Finalize(DspTiltSettingsCommands.ResetModuleCalibration);
                }

                return true;
            }

            // Neither reset command is pending, so the reply is left for other handlers.
            return false;
        }
    }
}
