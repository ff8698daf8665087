/*
 * Handles the reply to DspRetrieveChassisCalibrations. The reply is a 33-byte packet: a status
 * byte followed by eight little-endian floats for plot weights A-D and test weights A-D. Status 2
 * asks the module to reset and retry once, and a second status 2 while that retry is pending
 * becomes an error. Every error path goes through HandleError, which reports the error on all
 * eight weight properties and finalizes the request with the transformed exception.
 */
using System;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    public class DspRetrieveChassisCalibrationsHandler : ModuleCommandReplyHandler<DspTiltSettingsModule>
    {
        /// <summary>
        /// Set while a reset-and-retry is pending. It is cleared on success and in HandleError.
        /// </summary>
        private bool _resetting;

        public DspRetrieveChassisCalibrationsHandler(DspTiltSettingsModule module) : base(module)
        {
        }

        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // Returning false leaves the error unclaimed when this command is not pending.
            if (!commandFinalizer.HasCommand(CommandKeys.DspRetrieveChassisCalibrations))
            {
                return false;
            }

            _resetting = false;
            var finalizeError = commandFinalizer.TransformException(CommandKeys.DspRetrieveChassisCalibrations, error);
            Module.NotifyPropertyQueryError(ModuleKeys.PlotWeightA, finalizeError);
            Module.NotifyPropertyQueryError(ModuleKeys.PlotWeightB, finalizeError);
            Module.NotifyPropertyQueryError(ModuleKeys.PlotWeightC, finalizeError);
            Module.NotifyPropertyQueryError(ModuleKeys.PlotWeightD, finalizeError);
            Module.NotifyPropertyQueryError(ModuleKeys.TestWeightA, finalizeError);
            Module.NotifyPropertyQueryError(ModuleKeys.TestWeightB, finalizeError);
            Module.NotifyPropertyQueryError(ModuleKeys.TestWeightC, finalizeError);
            Module.NotifyPropertyQueryError(ModuleKeys.TestWeightD, finalizeError);
            commandFinalizer.Finalize(CommandKeys.DspRetrieveChassisCalibrations, finalizeError);
            return true;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            if (!commandFinalizer.HasCommand(CommandKeys.DspRetrieveChassisCalibrations))
            {
                return false;
            }

            // A wrong-length packet is still claimed as handled.
            if (!ValidateDataExactLength(data, 33, commandFinalizer))
            {
                return true;
            }

            var status = data[0];

            // Status 0 and 1 are accepted. Status 3 and values above 3 report an error and end
            // the request.
            if (status > 1)
            {
                InvalidPacketException exception;

                // Status 2 starts one reset-and-retry. A repeated status 2 while _resetting is set
                // ends the request with an error.
                if (status == 2)
                {
                    if (_resetting)
                    {
                        exception =
                            GetPacketError(
                                Resource.AnalogErrorSettingsIntegrityFailedResetFailed,
                                data, GetType().Name);
                        Module.Logger.Error(exception.Message);
                        HandleError(exception, commandFinalizer);

                        return true;
                    }
                    _resetting = true;
                    // A non-null result is reported through HandleError. Otherwise the request
                    // stays open, waiting for the reply to the retried retrieval.
                    Exception resetError = Module.ResetAndRetryRetrievingChassisCalibrations();

                    if (resetError != null)
                    {
                        HandleError(resetError, commandFinalizer);
                    }

                    return true;
                }
                if (status == 3)
                {
                    exception =
                        GetPacketError(Resource.CommandErrorInvalidControlCode,
                                       data, GetType().Name);
                    Module.Logger.Error(exception.Message);
                    HandleError(exception, commandFinalizer);
                    return true;
                }
                else
                {
                    exception =
                        GetPacketError(Resource.CommandErrorStatusCodeGreaterThan1,
                                       data, GetType().Name);
                    Module.Logger.Error(exception.Message);
                    HandleError(exception, commandFinalizer);
                    return true;
                }
            }

            // Each float occupies 4 bytes, starting at offsets 1, 5, …, 29; 1 + 8 × 4 gives the
            // 33-byte length.
            var plotWeightA = EndianAwareBitConverter.ToSingle(data, 1, Endianness.Little);
            var plotWeightB = EndianAwareBitConverter.ToSingle(data, 5, Endianness.Little);
            var plotWeightC = EndianAwareBitConverter.ToSingle(data, 9, Endianness.Little);
            var plotWeightD = EndianAwareBitConverter.ToSingle(data, 13, Endianness.Little);
            var testWeightA = EndianAwareBitConverter.ToSingle(data, 17, Endianness.Little);
            var testWeightB = EndianAwareBitConverter.ToSingle(data, 21, Endianness.Little);
            var testWeightC = EndianAwareBitConverter.ToSingle(data, 25, Endianness.Little);
            var testWeightD = EndianAwareBitConverter.ToSingle(data, 29, Endianness.Little);

            Module.PlotWeightA = plotWeightA;
            Module.PlotWeightB = plotWeightB;
            Module.PlotWeightC = plotWeightC;
            Module.PlotWeightD = plotWeightD;
            Module.TestWeightA = testWeightA;
            Module.TestWeightB = testWeightB;
            Module.TestWeightC = testWeightC;
            Module.TestWeightD = testWeightD;
            // A successful read clears the retry flag, so a later status 2 can trigger a new
            // reset.
            _resetting = false;
            // Error paths above finalize through HandleError and return before this point.
            commandFinalizer.Finalize(CommandKeys.DspRetrieveChassisCalibrations);
            
            return true;
        }
    }
}
