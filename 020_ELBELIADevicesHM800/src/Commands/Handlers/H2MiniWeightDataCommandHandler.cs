/*
 * Decodes weight-status packets for an AnalogModule, which may be a DspModule. It handles replies
 * to DspWeightRequest and AnalogWeightRequest as well as unsolicited packets. A 26-byte packet
 * yields Q, slope-and-motion voltage, three EOP values and a WeightErrorStatus. A one-byte packet
 * of value 3 only finalizes the analog request. Depending on the pending command, solicitation and
 * diagnostic mode, the values are stored through TrySetPropertyValue or through direct property
 * setters, and the matching command is finalized.
 */
using System;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    public class H2MiniWeightDataCommandHandler : ModuleCommandReplyHandler<AnalogModule>, IOrderedModuleCommandReplyHandler
    {
        /// <summary>
        /// Fixed at construction from the module's runtime type. It is used to accept unsolicited
        /// packets on DSP modules.
        /// </summary>
        private readonly bool _isDsp;

        public H2MiniWeightDataCommandHandler(AnalogModule module)
            : base(module)
        {
            _isDsp = module is DspModule;
        }

        /// <summary>
        /// A constant -1 reported through IOrderedModuleCommandReplyHandler.
        /// </summary>
        public int Order
        {
            get { return -1; }
        }

        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            if (!commandFinalizer.HasCommand(CommandKeys.DspWeightRequest) &&
                !commandFinalizer.HasCommand(CommandKeys.AnalogWeightRequest))
            {
                return false;
            }

            // When both requests are pending, DspWeightRequest takes precedence.
            int commandKey = commandFinalizer.HasCommand(CommandKeys.DspWeightRequest)
                                 ? CommandKeys.DspWeightRequest
                                 : CommandKeys.AnalogWeightRequest;

            Exception finalizeError = commandFinalizer.TransformException(commandKey, error);
            Module.NotifyPropertyQueryError(StatusKeys.Q, finalizeError);
            Module.NotifyPropertyQueryError(StatusKeys.SlopeAndMotionVoltage, finalizeError);
            Module.NotifyPropertyQueryError(StatusKeys.AccelerometerEop, finalizeError);
            Module.NotifyPropertyQueryError(StatusKeys.CompensatedTestWeightEop, finalizeError);
            Module.NotifyPropertyQueryError(StatusKeys.UncompensatedTestWeightEop, finalizeError);
            Module.NotifyPropertyQueryError(StatusKeys.WeightErrorStatus, finalizeError);
            commandFinalizer.Finalize(commandKey, finalizeError);
            return true;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // Unsolicited packets are accepted even when no weight request is pending.
            if (!unsolicited && !commandFinalizer.HasCommand(CommandKeys.DspWeightRequest) &&
                !commandFinalizer.HasCommand(CommandKeys.AnalogWeightRequest))
            {
                return false;
            }

            var exception = ValidatePacketNotNull(data);
            if (exception != null)
            {
                return HandleError(exception, commandFinalizer);
            }

            byte checkCommand;
            switch (data.Length)
            {
                case 1:
                    checkCommand = data[0];
                    break;

                case 26:
                    checkCommand = data[25];
                    break;

                default:
                    HandleError(GetInvalidPacketLengthError(25, data, GetType().Name), commandFinalizer);
                    return true;
            }

            //// checkCommand == 2 is the response for switching in/out of operational mode and from NormalToDiagnostic
            if (checkCommand == 3 && data.Length == 1)
            {
                // A one-byte packet of value 3 ends the analog request without any values. A
                // one-byte packet with another value continues into decoding below.
                commandFinalizer.Finalize(CommandKeys.AnalogWeightRequest);
                return true;
            }

            try
            {
                // Bytes 10-11 are little-endian and divided by 10000; for example, 0x10 0x27 gives
                // 10000, so Q = 1.0.
                double q = (double) EndianAwareBitConverter.ToUInt16(data.SubArray(10, 2), 0, Endianness.Little)/10000;

                // Scaled by the module's calibration voltage; for example, Q = 0.5 with 2.0 gives
                // 1.0.
                double slopeAndMotionVoltage = Module.SlopeAndMotion1GVoltage*q;
                int accelerometerEop = data[12];

                //// Only in diag mode is the command 3 received, the other command below is for 0x0002 in normal mode
                //// SW-167 A/0 error
                //// Data: A0 DE CA 38 3B 78 01 2B E7 01 01 01 01 8F 06 8F 06 8F 06 8F 06 02 FF F8 7F
                ////                                      ??????????? 
                int compensatedTestWeightEop = data[14];
                // Bytes 12, 14 and 16 are read as single bytes, and bytes 13 and 15 are not read.
                int uncompensatedTestWeightEop = data[16];

                // Bytes 23-24 are little-endian. Enum.ToObject accepts values that no member
                // defines.
                var weightErrorStatus =
                    (WeightErrorStatus) (Enum.ToObject(typeof (WeightErrorStatus),
                                                       EndianAwareBitConverter.ToUInt16(data.SubArray(23, 2), 0,
                                                                                        Endianness.Little)));

                // A solicited reply while the DSP request is pending, or any solicited packet with
                // command byte 2, finalizes DspWeightRequest.
                if (!unsolicited && (commandFinalizer.HasCommand(CommandKeys.DspWeightRequest) || checkCommand == 2))
                {
                    Module.TrySetPropertyValue(StatusKeys.Q, q, true);
                    Module.TrySetPropertyValue(StatusKeys.SlopeAndMotionVoltage, slopeAndMotionVoltage, true);
                    Module.TrySetPropertyValue(StatusKeys.AccelerometerEop, accelerometerEop, true);
                    Module.TrySetPropertyValue(StatusKeys.CompensatedTestWeightEop, compensatedTestWeightEop, true);
                    Module.TrySetPropertyValue(StatusKeys.UncompensatedTestWeightEop, uncompensatedTestWeightEop, true);
                    Module.TrySetPropertyValue(StatusKeys.WeightErrorStatus, weightErrorStatus, true);
                    commandFinalizer.Finalize(CommandKeys.DspWeightRequest);
                }
                else if (unsolicited && _isDsp || commandFinalizer.WasCommandExecutedInDiagnosticMode(CommandKeys.AnalogWeightRequest))
                {
                    // Reached for unsolicited packets on a DSP module, or when the analog request
                    // ran in diagnostic mode; && binds tighter than || in the condition.
                    Module.TrySetPropertyValue(StatusKeys.Q, q, true);
                    Module.TrySetPropertyValue(StatusKeys.SlopeAndMotionVoltage, slopeAndMotionVoltage, true);
                    Module.TrySetPropertyValue(StatusKeys.AccelerometerEop, accelerometerEop, true);
                    Module.TrySetPropertyValue(StatusKeys.CompensatedTestWeightEop, compensatedTestWeightEop, true);
                    Module.TrySetPropertyValue(StatusKeys.UncompensatedTestWeightEop, uncompensatedTestWeightEop, true);
                    Module.TrySetPropertyValue(StatusKeys.WeightErrorStatus, weightErrorStatus, true);
                    Module.LogDiagnosticData();

                    // An unsolicited packet has no command to finalize.
                    if (!unsolicited)
                    {
                        commandFinalizer.Finalize(CommandKeys.AnalogWeightRequest);
                    }
                }
                else
                {
                    // All remaining cases use the direct setters and finalize AnalogWeightRequest,
                    // including unsolicited packets on non-DSP modules.
                    Module.Q = q;
                    Module.SlopeAndMotionVoltage = slopeAndMotionVoltage;
                    Module.AccelerometerEop = accelerometerEop;
                    Module.CompensatedTestWeightEop = compensatedTestWeightEop;
                    Module.UncompensatedTestWeightEop = uncompensatedTestWeightEop;
                    Module.WeightErrorStatus = weightErrorStatus;
                    Module.LogDiagnosticData();
                    commandFinalizer.Finalize(CommandKeys.AnalogWeightRequest);
                }
            }
            catch (Exception e)
            {
                // Any exception raised during decoding is reported through HandleError, and the
                // method still returns true.
                HandleError(e, commandFinalizer);
            }

            return true;
        }
    }
}
