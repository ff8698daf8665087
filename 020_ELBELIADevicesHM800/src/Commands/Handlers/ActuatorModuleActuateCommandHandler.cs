using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.HM800.Properties;
using System.Globalization;

namespace ELBELIA.Devices.HM800.Commands.Handlers
{
    /// <summary>
    /// Represents a command handler for handing replies to actuator commands
    /// for an actuator system.
    /// </summary>
    public class ActuatorModuleActuateCommandHandler : ModuleCommandReplyHandler<ActuatorModule>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActuatorModuleActuateCommandHandler"/> class.
        /// </summary>
        /// <param name="actuatorModule">
        /// The actuator system module the handler is responsible for.
        /// </param>
        public ActuatorModuleActuateCommandHandler(ActuatorModule actuatorModule)
            : base(actuatorModule)
        {
        }

        /// <summary>
        /// Handles any error that occurs after a command reply has been received, 
        /// but is unknown if the actuators or the module itself.
        /// </summary>
        /// <param name="error">The exception thrown as a a result of the error.</param>
        /// <param name="commandFinalizer">
        /// The command pool that contains the actuation commands for finalizing the error.
        /// </param>
        /// <returns>
        ///	<c>true</c> if the error was handled; otherwise <c>false</c>.
        /// </returns>
        public override bool HandleError(Exception error, IModuleCommandFinalizer commandFinalizer)
        {
            // error not knowing what the message is for - we have to attempt error processing on all actuators
            // that have outstanding commands
            foreach (var actuator in Module.Actuators.OfType<GateActuator>())
            {
                // Each gate actuator turns the error into its own result, which is finalized
                // through that actuator's executor rather than through commandFinalizer. This
                // releases every actuator that has an outstanding command.
                var result = actuator.HandleCommandError(error);
                actuator.CommandExecutor.Finalize(result);
            }
            // Reports the error as handled even when the module has no gate actuators.
            return true;
        }

        /// <summary>
        /// Parses the specified actuation reply.
        /// </summary>
        /// <param name="unsolicited">
        /// A value indicating whether this is reply data from an unsolicited command.
        /// </param>
        /// <param name="data">
        /// The data to parse.  The first byte of <paramref name="data"/> will contain
        /// the command status byte.
        /// </param>
        /// <param name="commandFinalizer">The command finalizer used to finalize actuation commands.</param>
        /// <returns>
        /// <c>true</c> if the command was handled; otherwise <c>false</c>.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes",
            Justification = "Error is a generic exception thrown by the handler")]
        public override bool Parse(bool unsolicited, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            try
            {
                // A normal reply is exactly six bytes: actuator number, result code, a two-byte
                // big-endian duration, then two bytes that each hold two end-state nibbles.
                if (!ValidateDataExactLength(data, 6, commandFinalizer))
                {
                    // special case on some actuator modules - if invalid actuator was specified - we'll get back a one byte
                    // reply (two with presence detection enabled) with the actuator number requested
                    if (data != null && data.Length == 1)
                    {
                        // A one-byte reply names no command result, so the error goes to every
                        // gate actuator through HandleError.
                        Module.Logger.Warn("Unknown actuator specified in original command");
                        HandleError(new DeviceCommandException(
                            Resources.ActuatorModuleActuateCommandHandler_Parse_Unknown_actuator_specified_in_original_command_to_control_actuator),
                            commandFinalizer);
                    }
                    // Any length other than six returns false, including the one-byte case after
                    // its error has been raised.
                    return false;
                }

                // there is a special case here where for absolute actuation mode pressure, we 
                // may be controlling the second actuator channel/value group, so we need to normalize
                // the result - remove the 0x80 bit
                byte actuatorNumber = data[0];
                byte normalizedActNumber = actuatorNumber;
                
                // Numbers above 0x80 carry a flag in the top bit that is masked off only for the
                // range check. For example, 0x83 checks as actuator 3.
                if (actuatorNumber > 0x80)
                    normalizedActNumber = (byte)(actuatorNumber & 0x7F);

                // Only actuators 1 to 8 exist on the module. An out-of-range number fails every
                // pending gate actuator, because the reply cannot be tied to one of them.
                if (normalizedActNumber < 1 || normalizedActNumber > 8)
                {
                    InvalidPacketException exception = GetPacketError(
                        String.Format(CultureInfo.InvariantCulture, global::ELBELIA.Devices.Properties.Resource.The_actuator_number___0___is_out_of_range_, actuatorNumber),
                        data,
                        GetType().Name);
                    Module.Logger.Error(exception.Message);
                    HandleError(exception, commandFinalizer);
                    return false;
                }
				
                // The unmasked number is passed on so the static Parse can read the top-bit flag
                // itself.
                return Parse(Module, this, actuatorNumber, data, commandFinalizer);
            }
            catch(Exception error)
            {
                // Any exception raised while parsing, including index errors, is sent to all gate
                // actuators and reported as handled.
                return HandleError(error, commandFinalizer);
            }
        }

        /// <summary>
        /// Parses the specified actuation reply for a module.
        /// </summary>
        /// <param name="module">The module the reply is for.</param>
        /// <param name="handler">The handler request the parsing.</param>
        /// <param name="actuatorNumber">The actuator number specified in the reply.</param>
        /// <param name="data">The data to parse.</param>
        /// <param name="commandFinalizer">The command pool to finalize the command within.</param>
        /// <returns>
        /// <c>true</c> if the command was handled; otherwise <c>false</c>.
        /// </returns>
        protected internal static bool Parse(ActuatorModule module, IModuleCommandReplyHandler handler,
                                             byte actuatorNumber, byte[] data, IModuleCommandFinalizer commandFinalizer)
        {
            // The value is checked before the cast below, because Enum.ToObject accepts undefined
            // values without throwing.
            if (!Enum.IsDefined(typeof(ActuationResult), data[1]))
            {
                InvalidPacketException exception = GetPacketError(
                    module,
                    String.Format(CultureInfo.InvariantCulture, global::ELBELIA.Devices.Properties.Resource.The_actuation_result_value___0___is_out_of_range_, data[1]),
                    data,
                    handler.GetType().Name);
                module.Logger.Error(exception.Message);
                handler.HandleError(exception, commandFinalizer);
                return false;
            }

            // presence detection - we need to ignore 0x80 bit
            var presenceDetectionEnabled = false;
            // Strips the flag and records that presence detection is on, which selects the
            // unipolar end-state mapping. For example, 0x85 becomes actuator 5 with presence
            // detection on.
            if(actuatorNumber > 0x80)
            {
                actuatorNumber = (byte) (actuatorNumber & 0x7F);
                presenceDetectionEnabled = true;
            }

            var actuationResult = (ActuationResult) Enum.ToObject(typeof (ActuationResult), data[1]);

            GateActuator actuator = null;
            var endState = (byte)0;
            // Bytes 2 and 3 are big-endian. For example, 0x01 0x2C gives a duration of 300.
            int duration = EndianAwareBitConverter.ToUInt16(data, 2, Endianness.Big);
            // Actuators 5 to 8 reuse the nibble positions of 1 to 4: data[4] high and low nibbles
            // serve 1, 2 and 5, 6, and data[5] serves 3, 4 and 7, 8. Any other number leaves
            // actuator null, so the reply is dropped.
            switch (actuatorNumber)
            {
                case 0x01:
                    actuator = module.Actuator1;
                    endState = data[4].GetHighNibble();
                    break;
                case 0x02:
                    actuator = module.Actuator2;
                    endState = data[4].GetLowNibble();
                    break;
                case 0x03:
                    actuator = module.Actuator3;
                    endState = data[5].GetHighNibble();
                    break;
                case 0x04:
                    actuator = module.Actuator4;
                    endState = data[5].GetLowNibble();
                    break;
                case 0x05:
                    actuator = module.Actuator5;
                    endState = data[4].GetHighNibble();
                    break;
                case 0x06:
                    actuator = module.Actuator6;
                    endState = data[4].GetLowNibble();
                    break;
                case 0x07:
                    actuator = module.Actuator7;
                    endState = data[5].GetHighNibble();
                    break;
                case 0x08:
                    actuator = module.Actuator8;
                    endState = data[5].GetLowNibble();
                    break;
            }

            if (actuator != null)
            {
                // The end nibble has meaning only together with the actuator's type and the
                // presence flag.
                var actuationType = GetActuationType(actuator, presenceDetectionEnabled, endState);
                
                // if presence detection, need to notify executor
                var result = actuator.SetLastActuationResult(actuationResult, actuationType, duration);

                // ELBELIA-2021-001
                if (actuationResult == ActuationResult.Success)
                    module.RaiseActuatorActuated(new ActuatorActuatedEventArgs(actuator, duration));
				
                // The actuator's own executor gets the result first. The shared finalizer is used
                // only if the executor did not take it and the finalizer still holds that command.
                if (result != null && !actuator.CommandExecutor.Finalize(result))
                {
					// ELBELIA-2589
	                if(commandFinalizer.HasCommand(result.Command))
                        commandFinalizer.Finalize(result);
                }
            }

            // Returns true even when no actuator matched the number.
            return true;
        }

        /// <summary>
        /// Gets the actuation type for the actuator, inferring state given the type of presence detection
        /// active and the end state from the reply.
        /// </summary>
        /// <param name="actuator">The actuator to process.</param>
        /// <param name="isUnipolar">A value indicating whether presence detection is active.</param>
        /// <param name="endState">The end state of the actuator.</param>
        /// <returns>The actuation type of the result.</returns>
        public static ActuationType GetActuationType(GateActuator actuator, bool isUnipolar, byte endState)
        {
            // could have made this a 2D array indexed by actuator value, endState and presence detection
            // but figured this and case statement below made it more readable.

            // use active actuator type since actuator could be dual for a few types 
            // (wiper motor is the only one)
            var activeActuationType = ActuationType.Unknown;
            // End states not listed under a type give ActuationType.Unknown.
            switch (actuator.ActuatorType)
            {
                case Modules.Actuators.ActuatorType.Pneumatic:
                case Modules.Actuators.ActuatorType.Dual:
                    // Dual actuators always use the unipolar mapping, whatever the presence flag
                    // says.
                    if (isUnipolar || actuator.ActuatorType == Modules.Actuators.ActuatorType.Dual)
                    {
                        // only extension and retraction saturation are allowed by the unipolar command for single pneumatics and 
                        // pressures for dual pressures
                        // case statement only handles correct values for each type
                        switch (endState)
                        {
                            case 0x04:
                                activeActuationType = ActuationType.Extended;
                                break;
                            case 0x05:
                                activeActuationType = ActuationType.Retraction;
                                break;
                        }
                    }
                    else
                    {
                        // bipolar can have all states
                        // case statement means only correct end states will be evaluated
                        switch (endState)
                        {
                            // Bipolar single pneumatics map 0x04 to extended and 0x06 to
                            // retraction. 0x05 gives Unknown here.
                            case 0x04:
                                activeActuationType = ActuationType.Extended;
                                break;
                            case 0x06:
                            // ELBELIA-7308 Reclassify retraction check to handle some controllers that retpond
                            // with in-transit even for retraction...
                                activeActuationType = ActuationType.Retraction;
                                break;
                        }
                    }
                    break;
                // These types invert the pneumatic mapping: 0x04 is retraction and 0x05 is
                // extended.
                case Modules.Actuators.ActuatorType.HighCapacityPneumatic:
                case Modules.Actuators.ActuatorType.GrainGaugePneumatic:
                    // only extension and retraction saturation are allowed by the bipolar command for single pneumatics 
                    // we allow all end states
                    // case statement means only correct end states will be evaluated
                    switch (endState)
                    {
                        case 0x04:
                            activeActuationType = ActuationType.Retraction;
                            break;
                        case 0x05:
                            activeActuationType = ActuationType.Extended;
                            break;
                    }
                    break;

                // Directional actuators map 0x05 to retraction and 0x06 to extended.
                case Modules.Actuators.ActuatorType.Electromechanical:
                case Modules.Actuators.ActuatorType.Hydraulic:
                case Modules.Actuators.ActuatorType.WiperMotor:
                    // directional actuators only report retraction and extension states - unknown should never happen?
                    switch (endState)
                    {
                        case 0x05:
                            activeActuationType = ActuationType.Retraction;
                            break;
                        case 0x06:
                            activeActuationType = ActuationType.Extended;
                            break;
                    }
                    break;
            }

            return activeActuationType;
        }
    }
}
