/*
 * Reads the twelve module calibration values from a DspTiltSettingsModule's DSP in one reply.
 * Parse expects at least 49 bytes: a status byte, then twelve little-endian floats that are
 * written to ModuleAX through ModuleDZ before RetrieveModuleCalibration is finalized. A status of
 * 2 makes the module reset and retry once, tracked by _resetting; a second status 2 during that
 * retry ends in an error. HandleError reports a query error on all twelve properties and finalizes
 * the command. Both methods return false when RetrieveModuleCalibration is not pending, so the
 * reply or error is left for other handlers.
 */
namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    using System;
    using System.Linq;
    using ELBELIA.Devices;
    using ELBELIA.Devices.HM800.Commands.Executors;
    using ELBELIA.Devices.HM800.Modules;
    using ELBELIA.Devices.Properties;
    using JetBrains.Annotations;

    /// <summary>
    /// A <see cref="ModuleCommandReplyHandler{DspTiltSettingsModule}"/> for reading calibrations from <see cref="DspTiltSettingsModule"/>
    /// </summary>
    public class DspRetrieveModuleCalibrationsHandler : ModuleCommandReplyHandler<DspTiltSettingsModule>
    {
        /// <summary>
        /// True after a status-2 reply has started a reset and retry. While it is set, another
        /// status 2 is treated as a failure instead of retrying again. It is cleared on a
        /// successful parse and in HandleError.
        /// </summary>
        private bool _resetting;

        /// <summary> Initializes a new instance of the <see cref="DspRetrieveModuleCalibrationsHandler" /> class. </summary>
        /// <param name="module">   The module. </param>
        public DspRetrieveModuleCalibrationsHandler([NotNull] DspTiltSettingsModule module)
            : base(module)
        {
        }
        /// <summary>
        /// Handles the specified <paramref name="error"/> when Retrieving calibrations times out
        /// </summary>
        /// <remarks>
        /// This notifies each relevant property and finalizes the command - One bad command response is going to wipe out all the calibration values, their all
        /// retrieved by the same DSP command
        /// </remarks>
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // No RetrieveModuleCalibration command is pending, so this error is not consumed here.
            if (!commandFinalizer.HasCommand(DspTiltSettingsCommands.RetrieveModuleCalibration))
            {
                return false;
            }

            // Clearing the flag lets the next retrieve attempt one reset again.
            _resetting = false;
            var transformed = commandFinalizer.TransformException(DspTiltSettingsCommands.RetrieveModuleCalibration, error);

            // All twelve values come from the same reply, so one failure marks every one of them
            // as failed.
            Module.NotifyPropertyQueryError(nameof(Module.ModuleAX), transformed);
            Module.NotifyPropertyQueryError(nameof(Module.ModuleAY), transformed);
            Module.NotifyPropertyQueryError(nameof(Module.ModuleAZ), transformed);
            Module.NotifyPropertyQueryError(nameof(Module.ModuleDX), transformed);
            Module.NotifyPropertyQueryError(nameof(Module.ModuleBX), transformed);
            Module.NotifyPropertyQueryError(nameof(Module.ModuleBY), transformed);
            Module.NotifyPropertyQueryError(nameof(Module.ModuleBZ), transformed);
            Module.NotifyPropertyQueryError(nameof(Module.ModuleDY), transformed);
            Module.NotifyPropertyQueryError(nameof(Module.ModuleCX), transformed);
            Module.NotifyPropertyQueryError(nameof(Module.ModuleCY), transformed);
            Module.NotifyPropertyQueryError(nameof(Module.ModuleCZ), transformed);
            Module.NotifyPropertyQueryError(nameof(Module.ModuleDZ), transformed);

            commandFinalizer.Finalize(DspTiltSettingsCommands.RetrieveModuleCalibration, transformed);

            return true;
        }
        /// <summary>Parses the specified command response data</summary>
        /// <remarks>
        /// This stores the calibration values
        /// </remarks>
        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // Same guard as HandleError: a reply with no pending retrieve is left for other
            // handlers.
            if (!commandFinalizer.HasCommand(DspTiltSettingsCommands.RetrieveModuleCalibration))
            {
                return false;
            }

            // 49 bytes = 1 status byte + 12 floats × 4 bytes. Extra bytes are ignored.
            if (!ValidateDataMinimumLength(data, 49, commandFinalizer))
            {
                return true;
            }

            // Status 0 and 1 both fall through to decoding as success.
            var status = data[0];

            if (status > 1)
            {
                switch (status)
                {
                    // Setting storage, restore defaults and try again.
                    case 2:
                        // A reset-and-retry has already been tried, and the retry again reported
                        // status 2, so the command fails.
                        if (_resetting)
                        {
                            var error = GetPacketError(Resource.AnalogErrorSettingsIntegrityFailedResetFailed, data, GetType().Name);
                            Module.Logger.Error(error.Message);
                            HandleError(error, commandFinalizer);
                            return true;
                        }

                        _resetting = true;

                        // A null result means the reset and retry was started. The command stays
                        // pending, and the retry's reply comes back through this method.
                        var exception = Module.ResetAndRetryRetrievingModuleCalibrations();
                        if (exception != null)
                        {
                            HandleError(exception, commandFinalizer);
                        }

                        return true;
                    // Status 3 fails with an invalid control code error.
                    case 3:
                        var invalidControlCodeError = GetPacketError(Resource.CommandErrorInvalidControlCode, data, GetType().Name);
                        Module.Logger.Error(invalidControlCodeError.Message);
                        HandleError(invalidControlCodeError, commandFinalizer);
                        return true;
                    // Any status above 3 fails with a generic status error.
                    default:
                        var defaulterror = GetPacketError(Resource.CommandErrorStatusCodeGreaterThan1, data, GetType().Name);
                        Module.Logger.Error(defaulterror.Message);
                        HandleError(defaulterror, commandFinalizer);
                        return true;
                }
            }

            // Offsets 1, 5, 9 and 13 hold the X values for A–D, offsets 17–29 hold the Y values
            // and offsets 33–45 hold the Z values. Each value is 4 bytes, so the last one ends at
            // byte 48.
            var moduleAX = EndianAwareBitConverter.ToSingle(data, 1, Endianness.Little);
            var moduleBX = EndianAwareBitConverter.ToSingle(data, 5, Endianness.Little);
            var moduleCX = EndianAwareBitConverter.ToSingle(data, 9, Endianness.Little);
            var moduleDX = EndianAwareBitConverter.ToSingle(data, 13, Endianness.Little);
            var moduleAY = EndianAwareBitConverter.ToSingle(data, 17, Endianness.Little);
            var moduleBY = EndianAwareBitConverter.ToSingle(data, 21, Endianness.Little);
            var moduleCY = EndianAwareBitConverter.ToSingle(data, 25, Endianness.Little);
            var moduleDY = EndianAwareBitConverter.ToSingle(data, 29, Endianness.Little);
            var moduleAZ = EndianAwareBitConverter.ToSingle(data, 33, Endianness.Little);
            var moduleBZ = EndianAwareBitConverter.ToSingle(data, 37, Endianness.Little);
            var moduleCZ = EndianAwareBitConverter.ToSingle(data, 41, Endianness.Little);
            var moduleDZ = EndianAwareBitConverter.ToSingle(data, 45, Endianness.Little);

            // All twelve are decoded before any property is set, so a decoding exception leaves
            // the module's previous values in place.
            Module.ModuleAX = moduleAX;
            Module.ModuleBX = moduleBX;
            Module.ModuleCX = moduleCX;
            Module.ModuleDX = moduleDX;
            Module.ModuleAY = moduleAY;
            Module.ModuleBY = moduleBY;
            Module.ModuleCY = moduleCY;
            Module.ModuleDY = moduleDY;
            Module.ModuleAZ = moduleAZ;
            Module.ModuleBZ = moduleBZ;
            Module.ModuleCZ = moduleCZ;
            Module.ModuleDZ = moduleDZ;

            // The flag is cleared before finalizing, so a later status 2 on a new retrieve again
            // gets one reset.
            _resetting = false;
            commandFinalizer.Finalize(DspTiltSettingsCommands.RetrieveModuleCalibration);
            return true;
        }
    }
}
