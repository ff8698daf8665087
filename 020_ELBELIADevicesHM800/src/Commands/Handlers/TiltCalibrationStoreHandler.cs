/*
 * Handles the replies to the two store commands of a DspTiltSettingsModule.
 * StoreChassisCalibration covers the eight plot and test weights, and StoreModuleCalibration
 * covers the twelve module values. Parse checks the pending commands in that order and treats
 * status 0 or 1 as success: it marks each covered property as saved, then finalizes the command. A
 * higher status becomes a DeviceCommandException handed to HandleError, which marks the same
 * properties as setting errors and finalizes the command with the transformed exception. Both
 * methods return false when neither store command is pending.
 */
namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    using System;
    using ELBELIA.Devices.Properties;
    using ELBELIA.Devices.HM800.Commands.Executors;
    using ELBELIA.Devices.HM800.Modules;

    /// <summary>
    /// A <see cref="ModuleCommandReplyHandler{DspTiltModule}"/> for saving the Hydra calibration and setting registers.
    /// </summary>
    public class TiltCalibrationStoreHandler : ModuleCommandReplyHandler<DspTiltSettingsModule>
    {
        public TiltCalibrationStoreHandler(DspTiltSettingsModule module) : base(module)
        {
        }

        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // The chassis command takes priority; if both are pending, one call finalizes only the
            // chassis one.
            if(commandFinalizer.HasCommand(DspTiltSettingsCommands.StoreChassisCalibration))
            {
                // These notifications take only the property name, so the exception reaches
                // callers only through the finalized command.
                var transformed = commandFinalizer.TransformException(DspTiltSettingsCommands.StoreChassisCalibration, error);

                // All eight weights are stored by the one command, so a failure marks each of
                // them.
                Module.NotifyPropertySettingError(nameof(Module.PlotWeightA));
                Module.NotifyPropertySettingError(nameof(Module.PlotWeightB));
                Module.NotifyPropertySettingError(nameof(Module.PlotWeightC));
                Module.NotifyPropertySettingError(nameof(Module.PlotWeightD));
                Module.NotifyPropertySettingError(nameof(Module.TestWeightA));
                Module.NotifyPropertySettingError(nameof(Module.TestWeightB));
                Module.NotifyPropertySettingError(nameof(Module.TestWeightC));
                Module.NotifyPropertySettingError(nameof(Module.TestWeightD));

                commandFinalizer.Finalize(DspTiltSettingsCommands.StoreChassisCalibration, transformed);
                return true;
            }

            if (commandFinalizer.HasCommand(DspTiltSettingsCommands.StoreModuleCalibration))
            {
                var transformed = commandFinalizer.TransformException(DspTiltSettingsCommands.StoreModuleCalibration, error);

                // All twelve module values are stored together, so a failure marks each of them.
                Module.NotifyPropertySettingError(nameof(Module.ModuleAX));
                Module.NotifyPropertySettingError(nameof(Module.ModuleAY));
                Module.NotifyPropertySettingError(nameof(Module.ModuleAZ));
                Module.NotifyPropertySettingError(nameof(Module.ModuleDX));
                Module.NotifyPropertySettingError(nameof(Module.ModuleBX));
                Module.NotifyPropertySettingError(nameof(Module.ModuleBY));
                Module.NotifyPropertySettingError(nameof(Module.ModuleBZ));
                Module.NotifyPropertySettingError(nameof(Module.ModuleDY));
                Module.NotifyPropertySettingError(nameof(Module.ModuleCX));
                Module.NotifyPropertySettingError(nameof(Module.ModuleCY));
                Module.NotifyPropertySettingError(nameof(Module.ModuleCZ));
                Module.NotifyPropertySettingError(nameof(Module.ModuleDZ));

                commandFinalizer.Finalize(DspTiltSettingsCommands.StoreModuleCalibration, transformed);
                return true;
            }

            // Neither store command is pending, so the error is not consumed here.
            return false;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            if (commandFinalizer.HasCommand(DspTiltSettingsCommands.StoreChassisCalibration))
            {
                // At least one byte is required; bytes after the status are ignored, unlike the
                // exact-length check in the reset handler.
                if (!ValidateDataMinimumLength(data, 1, commandFinalizer))
                {
                    return true;
                }

                var status = data[0];

                // Example: status 0 or 1 is success. Status 2 makes HandleError mark all eight
                // weights as failed and finalize the chassis store.
                if (status > 1)
                {
                    var exception = new DeviceCommandException(Resource.AnalogErrorStoreSettingUnknown);
                    HandleError(exception, commandFinalizer);
                }
                else
                {
                    // Properties are marked saved before the command is finalized.
                    Module.NotifyPropertySettingSaved(nameof(Module.PlotWeightA));
                    Module.NotifyPropertySettingSaved(nameof(Module.PlotWeightB));
                    Module.NotifyPropertySettingSaved(nameof(Module.PlotWeightC));
                    Module.NotifyPropertySettingSaved(nameof(Module.PlotWeightD));
                    Module.NotifyPropertySettingSaved(nameof(Module.TestWeightA));
                    Module.NotifyPropertySettingSaved(nameof(Module.TestWeightB));
                    Module.NotifyPropertySettingSaved(nameof(Module.TestWeightC));
                    Module.NotifyPropertySettingSaved(nameof(Module.TestWeightD));

                    commandFinalizer.Finalize(DspTiltSettingsCommands.StoreChassisCalibration);
                }

                return true;
            }

            if (commandFinalizer.HasCommand(DspTiltSettingsCommands.StoreModuleCalibration))
            {
                // Reached only when no chassis store is pending; it uses the same one-byte
                // minimum.
                if (!ValidateDataMinimumLength(data, 1, commandFinalizer))
                {
                    return true;
                }

                var status = data[0];

                // A status above 1 fails the module store through HandleError with the same
                // exception type as the chassis branch.
                if (status > 1)
                {
                    var exception = new DeviceCommandException(Resource.AnalogErrorStoreSettingUnknown);
                    HandleError(exception, commandFinalizer);
                }
                else
                {
                    // Every module value written by the one command is marked saved before
                    // finalizing.
                    Module.NotifyPropertySettingSaved(nameof(Module.ModuleAX));
                    Module.NotifyPropertySettingSaved(nameof(Module.ModuleAY));
                    Module.NotifyPropertySettingSaved(nameof(Module.ModuleAZ));
                    Module.NotifyPropertySettingSaved(nameof(Module.ModuleDX));
                    Module.NotifyPropertySettingSaved(nameof(Module.ModuleBX));
                    Module.NotifyPropertySettingSaved(nameof(Module.ModuleBY));
                    Module.NotifyPropertySettingSaved(nameof(Module.ModuleBZ));
                    Module.NotifyPropertySettingSaved(nameof(Module.ModuleDY));
                    Module.NotifyPropertySettingSaved(nameof(Module.ModuleCX));
                    Module.NotifyPropertySettingSaved(nameof(Module.ModuleCY));
                    Module.NotifyPropertySettingSaved(nameof(Module.ModuleCZ));
                    Module.NotifyPropertySettingSaved(nameof(Module.ModuleDZ));

                    commandFinalizer.Finalize(DspTiltSettingsCommands.StoreModuleCalibration);
                }

                return true;
            }

            // Neither store command is pending, so the reply is left for other handlers.
            return false;
        }
    }
}
