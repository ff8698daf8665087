/*
 * Decodes six-byte actuation-result replies from a DSP and records the result on one of the
 * module's gate actuators, then finalizes that actuator's command executor. The instance Parse
 * checks the length and the actuator number and then delegates to the static Parse. The static
 * Parse also accepts any DspModule and reply handler. HandleError passes the error to each
 * configured actuator and finalizes each one's executor, so a bad reply ends pending commands on
 * all of them.
 */
using System;
using System.Globalization;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    public class DspActuatorCommandHandler : ModuleCommandReplyHandler<DspModule>
    {
        public DspActuatorCommandHandler(DspModule module) : base(module)
        {
        }

        /// <summary>
        /// Actuators 1 and 2 are always handled. Actuators 3 and 4 are handled only when both
        /// exist, and actuator 5 whenever it exists.
        /// </summary>
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            ModuleCommandFinalizeResult result1 = Module.DspActuator1.HandleCommandError(error);
            Module.DspActuator1.CommandExecutor.Finalize(result1);
            ModuleCommandFinalizeResult result2 = Module.DspActuator2.HandleCommandError(error);
            Module.DspActuator2.CommandExecutor.Finalize(result2);

            if (Module.DspActuator3 != null && Module.DspActuator4 != null)
            {
                ModuleCommandFinalizeResult result3 = Module.DspActuator3.HandleCommandError(error);
                Module.DspActuator3.CommandExecutor.Finalize(result3);
                ModuleCommandFinalizeResult result4 = Module.DspActuator4.HandleCommandError(error);
                Module.DspActuator4.CommandExecutor.Finalize(result4);
            }

            if (Module.DspActuator5 != null)
            {
                var behindActuatorResult = Module.DspActuator5.HandleCommandError(error);
                Module.DspActuator5.CommandExecutor.Finalize(behindActuatorResult);
            }

            return true;
        }

        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // actuator, result, open/close return (2bytes), open/close exists(1nibble), open/close endpoints (1nible), close/open return (reversed), close/open exist, close/open endpoints
            try
            {
                // A reply that is not exactly 6 bytes is rejected with false.
                if (!ValidateDataExactLength(data, 6, commandFinalizer))
                    return false;

                byte actuatorNumber = data[0];
                byte checkActuatorNumberValue = actuatorNumber;
                
                // The high bit flags a behind-actuator result, and masking with 0x7F gives the
                // number; for example, 0x82 becomes 2. Because the test is strictly above 128, a
                // value of 0x80 is not masked and fails the range check.
                if (actuatorNumber > 128)
                {
                    checkActuatorNumberValue = (byte)(actuatorNumber & 0b01111111);
                }

                if (checkActuatorNumberValue < 1 || checkActuatorNumberValue > 6)
                {
                    var exception = GetPacketError(
                        String.Format(CultureInfo.InvariantCulture, Resource.The_actuator_number___0___is_out_of_range_, actuatorNumber), data, GetType().Name);
                    Module.Logger.Error(exception.Message);
                    HandleError(exception, commandFinalizer);
                    return false;
                }

                // The unmasked number is passed on so that the static Parse can re-derive the
                // behind flag.
                return Parse(Module, this, actuatorNumber, data, commandFinalizer);
            }
            catch (Exception exception)
            {
                // Any exception raised while parsing goes to HandleError, and its result (true) is
                // returned.
                return HandleError(exception, commandFinalizer);
            }
        }

        /// <summary>
        /// Byte 1 must be a defined ActuationResult value; otherwise the error is logged, reported
        /// through the given handler, and false is returned.
        /// </summary>
        protected internal static bool Parse(DspModule module, IModuleCommandReplyHandler handler, byte actuatorNumber, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            if (!Enum.IsDefined(typeof(ActuationResult), data[1]))
            {
                InvalidPacketException exception = GetPacketError(module,
                                                                   String
                                                                       .Format(
                                                                           CultureInfo.InvariantCulture,
                                                                           Resource.The_actuation_result_value___0___is_out_of_range_,
                                                                           data[1]), data, handler.GetType().Name);
                module.Logger.Error(exception.Message);
                handler.HandleError(exception, commandFinalizer);
                return false;
            }

            var isBehindActuatorResult = false;
            if (actuatorNumber > 128)
            {
                actuatorNumber = (byte)(actuatorNumber & 0b01111111);
                isBehindActuatorResult = true;
            }

            var actuationResult = (ActuationResult) Enum.ToObject(typeof (ActuationResult), data[1]);

            
            GateActuator actuator = null;
            byte nibbleValue = 0;
            // Bytes 2-3 are big-endian, unlike the little-endian fields in other replies; for
            // example, 0x01 0x2C gives 300.
            var timingValue = EndianAwareBitConverter.ToUInt16(data, 2, Endianness.Big);

            // Actuator 1 reads the high nibble of byte 4 and actuator 2 the low nibble of byte 4.
            // Actuator 3 reads the high nibble of byte 5 and actuator 4 the low nibble. Actuator 5
            // shares the high nibble of byte 5 with actuator 3. Number 6 matches no case.
            switch (actuatorNumber)
            {
                case 1:
                    actuator = module.DspActuator1;
                    nibbleValue = data[4].GetHighNibble();
                    break;

                case 2:
                    actuator = module.DspActuator2;
                    nibbleValue = data[4].GetLowNibble();
                    break;

                case 3:
                    actuator = module.DspActuator3;
                    nibbleValue = data[5].GetHighNibble();
                    break;

                case 4:
                    actuator = module.DspActuator4;
                    nibbleValue = data[5].GetLowNibble();
                    break;

                case 5:
                    actuator = module.DspActuator5;
                    nibbleValue = data[5].GetHighNibble();
                    break;
            }

            // The actuator is null when the matched actuator is not configured or no case matched.
            // Nothing is finalized then, but true is still returned.
            if (actuator != null)
            {
                // The actuation type is derived from the actuator, the behind flag and the
                // selected nibble.
                ActuationType actuationType = ActuatorModuleActuateCommandHandler.GetActuationType(actuator, isBehindActuatorResult, nibbleValue);
                ModuleCommandFinalizeResult result = actuator.SetLastActuationResult(actuationResult, actuationType, timingValue);
                actuator.CommandExecutor.Finalize(result);
            }

            return true;
        }
    }
}
