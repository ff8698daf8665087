namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    using System;
    using ELBELIA.Devices.Properties;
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
            // Command 203 is checked before 202. If both are pending, an error goes to 203 first.
            if (commandFinalizer.HasCommand(203))
            {
                commandFinalizer.Finalize(203,
                                            commandFinalizer.TransformException(203, error));
                return true;
            }

            if (commandFinalizer.HasCommand(202))
            {
                commandFinalizer.Finalize(202,
                                            commandFinalizer.TransformException(202, error));
                return true;
            }

            return false;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // Parse routes a reply by whichever command is pending, in the same 203-then-202 order
            // as HandleError.
            if (commandFinalizer.HasCommand(203))
            {
                if (!ValidateDataExactLength(data, 1, commandFinalizer))
                {
                    return true;
                }

                var status = data[0];

                // Status 0 or 1 is success. Anything higher becomes a generic restore-defaults
                // error that finalizes the same command.
                if (status > 1)
                {
                    var exception = new DeviceCommandException(Resource.AnalogErrorRestoreDefaultsUnknown);
                    HandleError(exception, commandFinalizer);
                }
                else
                {
                    commandFinalizer.Finalize(203);
                }

                return true;
            }

            if (commandFinalizer.HasCommand(202))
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
                    commandFinalizer.Finalize(202);
                }

                return true;
            }

            return false;
        }
    }
}
