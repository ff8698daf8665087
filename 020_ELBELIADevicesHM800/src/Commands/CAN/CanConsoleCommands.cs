/*
 * Sends console-module commands over CAN: running the classic state machine (start, flush, shut
 * down), printing text to the display, setting up actuators by hand, driving the stop/go light,
 * and reading switches and the manual setup back. Each public method packs its arguments into a
 * control-byte array and hands it, with a command byte, a timeout and a CAN command type, to the
 * inherited Execute, which returns the CommandExecutionState. FlushClassic,
 * ShutdownClassicStateMachine and StartClassicStateMachine all use command 118 and differ only by
 * their first control byte (1 or 2, 3, or 10). Every 16-bit value is written big-endian, high byte
 * first.
 */
using System;
using System.Globalization;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;
using ActuationType = ELBELIA.Devices.Actuators.ActuationType;

namespace ELBELIA.Devices.HM800.Commands.CAN
{
    /// <summary>
    /// Holds no state of its own; address, transport and logger are kept by the base class.
    /// </summary>
    public class CanConsoleCommands : CanCommunicationCommands, IConsoleCommands
    {
        /// <summary>
        /// Registers no control translator, so every command is sent with the command types chosen
        /// in each method.
        /// </summary>
        public CanConsoleCommands(byte canAddress, Devices.HM800.CAN.IO.ICanCommunication can, IDeviceLogger logger) : base(canAddress, can, logger)
        {
        }

        #region Constants

        /// <summary>
        /// Control bytes for command 118; the first control byte of the payload selects the action.
        /// </summary>
        private const byte ShutdownAfterFlushStateMachineControl = 2;
        private const byte FlushStateMachineControl = 1;
        private const byte ShutdownStateMachineControl = 3;
        private const byte StartStateMachineControl = 10;

        /// <summary>
        /// Shared by the flush, shutdown and start methods below; only the first control byte tells
        /// them apart.
        /// </summary>
        private const byte ClassicStateMachineCommand = 118;
        private const byte PrintCommand = 119;
        private const byte ManualSetupCommand = 120;
        private const byte GetManualSetupCommand = 121;
        private const byte GetStatusCommand = 122;
        private const byte SetStopGoLightCommand = 124;

        #endregion Constants

        #region Implementation of IConsoleCommands

        public CommandExecutionState FlushClassic(bool shutdownAfterFlush)
        {
            // One control byte: 2 flushes and then shuts down, 1 only flushes.
            var controls = new[] { shutdownAfterFlush ? ShutdownAfterFlushStateMachineControl : FlushStateMachineControl };
            const ushort timeout = 1250;
            return Execute(ClassicStateMachineCommand, controls, timeout, CanCommandType.Standard);
        }

        /// <summary>
        /// This command is used to retrieve all switches on the console, including door switches, and baffle and dump valve switches.
        /// </summary>
        /// <returns></returns>
        public CommandExecutionState GetConsoleSwitches()
        {
            // No control bytes are sent; the switch states come back in the reply.
            const ushort timeout = 1250;
            return Execute(GetStatusCommand, timeout, CanCommandType.Standard);
        }

        public CommandExecutionState GetManualSetup()
        {
            const ushort timeout = 1250;
            return Execute(GetManualSetupCommand, timeout, CanCommandType.Standard);
        }

        /// <summary>
        /// Prints a five character string to the console display.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public CommandExecutionState Print(string data)
        {
            // Strings shorter than five characters are padded with spaces; longer ones are sent
            // whole, not cut. A null string throws NullReferenceException here.
            if (data.Length < 5)
            {
                data = data.PadRight(5, ' ');
            }
            // A newline and a NUL terminator are appended after padding, so "OK" becomes "OK
            // \n\0", seven bytes.
            data += '\n';
            data += '\0';

            // Encoding.ASCII replaces characters outside ASCII with '?'.
            var controls = System.Text.Encoding.ASCII.GetBytes(data);

            const ushort timeout = 1250;
            return Execute(PrintCommand, controls, timeout, CanCommandType.Standard);
        }

        /// <summary>
        /// Sends a hand-packed 40-byte payload; the MANUAL_SETUP struct is built only for the log
        /// message.
        /// </summary>
        public CommandExecutionState SetManualSetup(ActuationSetup actuator1OpenSetup, ActuationSetup actuator1CloseSetup, ActuationSetup actuator2OpenSetup, ActuationSetup actuator2CloseSetup, ActuationSetup actuator3OpenSetup, ActuationSetup actuator3CloseSetup, ActuationSetup actuator4OpenSetup, ActuationSetup actuator4CloseSetup)
        {
            var setup = GetManualSetup(actuator1OpenSetup, actuator1CloseSetup, actuator2OpenSetup, actuator2CloseSetup, actuator3OpenSetup, actuator3CloseSetup, actuator4OpenSetup, actuator4CloseSetup);

            Logger.InfoFormatted(CultureInfo.InvariantCulture,
                "Configuring the console with the following settings:{0}{1}", Environment.NewLine, setup);

            // Eight setups of five bytes each.
            var replacement = new byte[40];

            // Order matters: setups alternate open and close per actuator, so an even index means
            // Open and an odd index means Close.
            var actuatorSetups = new[]
            {
                actuator1OpenSetup, actuator1CloseSetup, actuator2OpenSetup, actuator2CloseSetup, actuator3OpenSetup, actuator3CloseSetup, actuator4OpenSetup, actuator4CloseSetup
            };

            var j = 0;
            // Per setup, five bytes: limit-switch byte (0 when no switch is present), drive-state
            // byte with the flag true, transition time high then low byte, drive-state byte with
            // the flag false. For example, i = 3 is actuator 2 close and fills bytes 15 to 19.
            for (var i = 0; i < actuatorSetups.Length; i++)
            {
                var type = i % 2 == 0 ? ActuationType.Open : ActuationType.Close;
                var actuatorSetup = actuatorSetups[i];

                // Convert.ToUInt16 throws OverflowException when the transition time is outside 0
                // to 65535.
                var transitionTime = EndianAwareBitConverter.GetBytes(Convert.ToUInt16(actuatorSetup.TransitionTime), Endianness.Big);
                //1
                replacement[j++] = actuatorSetup.LimitSwitchPresent ? CanActuatorCommands.GetActuatorLimitSwitchByte((byte)actuatorSetup.ActuatorNumber, type) : (byte)0;
                //1
                replacement[j++] = CanActuatorCommands.GetActuatorDriveStateByte(actuatorSetup.ActuatorType, type, true);
                //2
                replacement[j++] = transitionTime[0];
                replacement[j++] = transitionTime[1];
                //1
                replacement[j++] = CanActuatorCommands.GetActuatorDriveStateByte(actuatorSetup.ActuatorType, type, false);
            }

            var timeout = 1250;
            // Sent as a Control command, unlike most console commands, which are Standard.
            return Execute(ManualSetupCommand, replacement, timeout, CanCommandType.Control);
        }

        /// <summary>
        /// Wraps each of the eight setups in an ACTUATION_SETUP; static so it needs no console
        /// instance.
        /// </summary>
        internal static MANUAL_SETUP GetManualSetup(ActuationSetup actuator1OpenSetup, ActuationSetup actuator1CloseSetup,
                                                    ActuationSetup actuator2OpenSetup, ActuationSetup actuator2CloseSetup,
                                                    ActuationSetup actuator3OpenSetup, ActuationSetup actuator3CloseSetup,
                                                    ActuationSetup actuator4OpenSetup, ActuationSetup actuator4CloseSetup)
        {
            return new MANUAL_SETUP
            {
                Actuator1CloseSetup = new ACTUATION_SETUP(actuator1CloseSetup),
                Actuator1OpenSetup = new ACTUATION_SETUP(actuator1OpenSetup),
                Actuator2CloseSetup = new ACTUATION_SETUP(actuator2CloseSetup),
                Actuator2OpenSetup = new ACTUATION_SETUP(actuator2OpenSetup),
                Actuator3CloseSetup = new ACTUATION_SETUP(actuator3CloseSetup),
                Actuator3OpenSetup = new ACTUATION_SETUP(actuator3OpenSetup),
                Actuator4CloseSetup = new ACTUATION_SETUP(actuator4CloseSetup),
                Actuator4OpenSetup = new ACTUATION_SETUP(actuator4OpenSetup)
            };
        }

        /// <summary>
        /// This commmand is used to set the overall brightness of the stop and go light on the front of the door.
        /// </summary>
        /// <param name="color"></param>
        /// <param name="state"></param>
        /// <param name="brightness"></param>
        public CommandExecutionState SetStopGoLight(StopGoLightColor color, StopGoLightState state, int brightness)
        {
            //Control byte 0 = brightness %
            //Control byte 1 = on or off (0 and 1 respectivley)
            //Control byte 2 = color red or green (0 and 1 respectivley)
            var controls = new[] { (byte)brightness, (byte)state, (byte)color };
            // Each int is cast to a byte; in an unchecked context a brightness above 255 wraps, so
            // 300 becomes 44.
            const ushort timeout = 1250;

            return Execute(SetStopGoLightCommand, controls, timeout, CanCommandType.Standard);
        }

        /// <summary>
        /// This command is used to shutdown the state machine if it jammed and could not be shutdown by the class.
        /// </summary>
        public CommandExecutionState ShutdownClassicStateMachine()
        {
            // Control byte 3 on command 118 stops the state machine.
            var controls = new[] { ShutdownStateMachineControl };
            const ushort timeout = 1250;
            return Execute(ClassicStateMachineCommand, controls, timeout, CanCommandType.Standard);
        }

        /// <summary>
        /// This command is used to start the state machine using the state machine setup passed in.
        /// </summary>
        /// <param name="setup"></param>
        public CommandExecutionState StartClassicStateMachine(ClassicStateMachineSetup setup)
        {
            // Each setting is cast to ushort before packing.
            var can = new CLASSIC_STATE_MACHINE_SETUP
                          {
                              bottomOST = (ushort)setup.BottomActuatorOpenStateTime,
                              midOST = (ushort)setup.MiddleActuatorOpenStateTime,
                              topOST = (ushort)setup.TopActuatorOpenStateTime,
                              levelDetectDelay = (ushort)setup.LevelDetectDelay,
                              weightHoldOffTime = (ushort)setup.WeighHoldOffTime,
                              clearingDelay = (ushort)setup.ClearDelay,
                              levelDetectOpenThreshold = (ushort)setup.LevelDetectOpenThreshold,
                              levelDetectCloseThreshold = (ushort)setup.LevelDetectCloseThreshold,
                              weighTime = (ushort)setup.WeighTime
                          };

            // Control byte 10, then nine big-endian 16-bit values in wire order: top, middle and
            // bottom open state times, level-detect delay, weigh hold-off, clearing delay,
            // level-detect open and close thresholds, weigh time. This order differs from the
            // struct initializer above.
            var controls = new byte[19];
            controls[0] = StartStateMachineControl;

            // For example, a top open state time of 1500 (0x05DC) gives controls[1] = 0x05 and
            // controls[2] = 0xDC.
            var msb = EndianAwareBitConverter.GetBytes(can.topOST, Endianness.Big);
            controls[1] = msb[0];
            controls[2] = msb[1];

            msb = EndianAwareBitConverter.GetBytes(can.midOST, Endianness.Big);
            controls[3] = msb[0];
            controls[4] = msb[1];

            msb = EndianAwareBitConverter.GetBytes(can.bottomOST, Endianness.Big);
            controls[5] = msb[0];
            controls[6] = msb[1];

            msb = EndianAwareBitConverter.GetBytes(can.levelDetectDelay, Endianness.Big);
            controls[7] = msb[0];
            controls[8] = msb[1];

            msb = EndianAwareBitConverter.GetBytes(can.weightHoldOffTime, Endianness.Big);
            controls[9] = msb[0];
            controls[10] = msb[1];

            msb = EndianAwareBitConverter.GetBytes(can.clearingDelay, Endianness.Big);
            controls[11] = msb[0];
            controls[12] = msb[1];

            msb = EndianAwareBitConverter.GetBytes(can.levelDetectOpenThreshold, Endianness.Big);
            controls[13] = msb[0];
            controls[14] = msb[1];

            msb = EndianAwareBitConverter.GetBytes(can.levelDetectCloseThreshold, Endianness.Big);
            controls[15] = msb[0];
            controls[16] = msb[1];

            msb = EndianAwareBitConverter.GetBytes(can.weighTime, Endianness.Big);
            controls[17] = msb[0];
            controls[18] = msb[1];

            const ushort timeout = 1250;
            return Execute(ClassicStateMachineCommand, controls, timeout, CanCommandType.Standard);
        }

        #endregion Implementation of IConsoleCommands
    }
}
