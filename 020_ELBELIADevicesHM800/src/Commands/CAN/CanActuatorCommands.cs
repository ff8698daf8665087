using System;
using System.Collections.Generic;
using System.Text;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.IO.Ports;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;
using ELBELIA.Devices.HM800.Properties;

namespace ELBELIA.Devices.HM800.Commands.CAN
{
    /// <summary>
    /// Command set which is specific to the CAN communication of the actuator control module.
    /// </summary>
    public class CanActuatorCommands : CanCommunicationCommands, IActuatorCommands
    {
        /// <summary>
        /// Command ids for the timer settings have no CanCommandIds entry and are sent as raw
        /// bytes. Both messages carry a Get or Set sub-parameter as their first data byte.
        /// </summary>
        private const byte StoreSettingsCommandId = 119;
        private const byte RetrieveSettingsCommandId = 120;

        public CanActuatorCommands(byte canAddress, Devices.HM800.CAN.IO.ICanCommunication can, IDeviceLogger logger) :
            base(canAddress, can, logger)
        {
            // Replies to the ActuatorSet command are reduced to their first data byte, both for
            // the control value and for the result.
            IControlTranslator controller = ControlTranslator.Create(data => data[0], data => data[0]);
            // The translator is registered once per instance, keyed on this module's address, so
            // every ControlActuator reply from this module goes through it.
            Can.AddControlTranslator(new CanCommandKey(CanAddress, CanCommandIds.ActuatorSet), controller);
        }

        public CommandExecutionState CloseActuator(int actuatorNumber, ActuatorType actuatorType, int transitionTime, bool useLimitSwitch)
        {
            return ControlActuator(actuatorNumber, actuatorType, transitionTime, useLimitSwitch, ActuationType.Retract);
        }

        public CommandExecutionState OpenActuator(int actuatorNumber, ActuatorType actuatorType, int transitionTime, bool useLimitSwitch)
        {
            return ControlActuator(actuatorNumber, actuatorType, transitionTime, useLimitSwitch, ActuationType.Push);
        }

        public CommandExecutionState PulseActuator(int actuatorNumber, int drive, int end, int transitionTime)
        {
            // Pulse sends no limit switches, and drive and end are truncated to a byte each, so
            // values above 255 wrap.
            return ControlActuator(actuatorNumber, ActuatorBitField.None, (byte)drive, transitionTime, (byte)end, ActuatorType.Pulse);
        }

        public CommandExecutionState SetMode(ActuatorModuleMode mode)
        {
            // The first data byte selects set or get within ActuatorSetControl. Setting the mode
            // appends the mode as a second byte.
            return Execute(() => Can.SendCommand(CanAddress, CanCommandIds.ActuatorSetControl, new[] { (byte)CanCommandIds.ActuatorSetControlParameters.SetMode, (byte)mode }));
        }

        public CommandExecutionState GetMode()
        {
            return Execute(() => Can.SendCommand(CanAddress, CanCommandIds.ActuatorSetControl, new byte[] { (byte)CanCommandIds.ActuatorSetControlParameters.GetMode }));
        }

        public CommandExecutionState RetrieveSettings()
        {
            return Execute(() => Can.SendCommand(CanAddress, RetrieveSettingsCommandId, new byte[] { (byte)CanCommandIds.ActuatorControlSettingsParameters.Get }));
        }

        public CommandExecutionState StoreSettings(ActuatorTimerSettings settings)
        {
            // The Set sub-parameter must come first, followed by the serialized timer settings.
            var data = new List<byte> { (byte)CanCommandIds.ActuatorControlSettingsParameters.Set };
            data.AddRange(settings.ToByteArray());
            return Execute(() => Can.SendCommand(CanAddress, StoreSettingsCommandId, data.ToArray()));
        }

        #region ActuatorCtrl CAN-Command 127 - Control

        /// <summary>
        /// Generic function to control the ActuatorCtrl module
        /// </summary>
        /// <param name="actuatorNumber">The number of thr actuator of the module (not bit encoded). Value has to be greater than 0. Valid values depend on the used module type.</param>
        /// <param name="actuatorType">The type of the actuators which are located at the actuatorNumber. This is needed to determine the drive state when moving the actuator.</param>
        /// <param name="transitionTime">Time in which the movement has to be made.</param>
        /// <param name="useLimitSwitch">Defines if the limit switches of the actuator who is located at actuatorNumber are used or not</param>
        /// <param name="actuationType">The action (push or retract) of the actuator.</param>
        public CommandExecutionState ControlActuator(int actuatorNumber, ActuatorType actuatorType, int transitionTime, bool useLimitSwitch, ActuationType actuationType)
        {
            // The limit switch lookup throws NotSupportedException for numbers it does not map,
            // and with limit switches enabled that happens before anything is sent.
            byte limitSwitches = useLimitSwitch ? GetActuatorLimitSwitchByte((byte)actuatorNumber, actuationType) : ActuatorBitField.None;
            byte driveState;
            byte endState;
            // Above 8, both the drive and the end state use the start-state mapping, whatever the
            // actuator type.
            if (actuatorNumber > 8)
            {
                // 2 * 16 way actuator control module. The settings are the same for each 8 actuators.
                driveState = GetActuatorDriveStateByte(actuatorType, actuationType, true);
                endState = GetActuatorDriveStateByte(actuatorType, actuationType, true);
            }
            else
            {
                // Pneumatic actuators on the first eight outputs start with the non-precedence
                // state. All other types start with the precedence or pulse state.
                if (actuatorType == ActuatorType.Pneumatic)
                {
                    driveState = GetActuatorDriveStateByte(actuatorType, actuationType, false);
                }
                else
                {
                    driveState = GetActuatorDriveStateByte(actuatorType, actuationType, true);
                }
                // On the first eight outputs the end state always uses the end mapping, which
                // gives a pulse actuator the Active state.
                endState = GetActuatorDriveStateByte(actuatorType, actuationType, false);
            }
            return ControlActuator(actuatorNumber, limitSwitches, driveState, transitionTime, endState, actuatorType);
        }

        /// <summary>
        /// Generic function to control the ActuatorCtrl module
        /// </summary>
        /// <param name="actuatorNumber">The number of thr actuator of the module (not bit encoded). Value has to be greater than 0. Valid values depend on the used module type.</param>
        /// <param name="limitSwitchBitField">Defines if the limit switches of the actuator who is located at actuatorNumber are used or not</param>
        /// <param name="driveState">Defines the drive state (push, retract, pulse) of the actuator. Is depending on the actuator type.</param>
        /// <param name="transitionTime">Time in which the movement has to be made.</param>
        /// <param name="endState">The end state at the end of the movement</param>
        /// <param name="actuatorType">The type of the actuator.</param>
        public CommandExecutionState ControlActuator(int actuatorNumber, byte limitSwitchBitField, byte driveState, int transitionTime, byte endState, ActuatorType actuatorType)
        {
            // Layout: number, limit switch bits, drive state, transition time as two big-endian
            // bytes, end state.
            var data = new byte[6];

            // Convert.ToUInt16 throws OverflowException for times below 0 or above 65535, so
            // out-of-range times never reach the bus. For example, 1000 encodes as 0x03 0xE8.
            var encodedTime = EndianAwareBitConverter.GetBytes(Convert.ToUInt16(transitionTime), Endianness.Big);

            //The parameter 128 indicates that the ActuatorCtrl should use the second bank of 8 actuators.
            if (actuatorNumber > 4 && actuatorNumber < 128)
            {
                // Numbers 5 to 127 get bit 7 set to address the second bank. For example, 6
                // becomes 134. Numbers 1 to 4, and values of 128 or more that already carry the
                // bit, go out unchanged.
                data[0] = (byte)(actuatorNumber | 128);
            }
            else
            {
                data[0] = (byte)actuatorNumber;
            }
            data[1] = limitSwitchBitField;
            data[2] = driveState;
            data[3] = encodedTime[0];
            data[4] = encodedTime[1];
            data[5] = endState;
            // The wait is never shorter than the default timeout and grows with long transitions,
            // so the reply is not given up on while the actuator is still moving.
            var timeout = Math.Max(DeviceDefines.DefaultDeviceTimeout, transitionTime + DeviceDefines.TransitionTimeExtension);
            return Execute(() => Can.SendCommand(CanAddress, CanCommandIds.ActuatorSet, data, timeout));
        }

        /// <summary>
        /// Returns the the byte which defines the limit switches to use for a certain actuator and the given action.
        /// </summary>
        /// <param name="actuatorNumber">The actuator</param>
        /// <param name="actuationType">The action</param>
        internal static byte GetActuatorLimitSwitchByte(byte actuatorNumber, ActuationType actuationType)
        {
            byte limitSwitch;
            // Actuators 1 and 5, 2 and 6, 3 and 7, and 4 and 8 share one limit switch bit pattern,
            // including their multiple-actuator forms.
            switch (actuatorNumber)
            {
                case ActuatorNumber.Actuator1:
                case ActuatorNumber.Actuator5:
                case ActuatorNumber.MultipleAny + ActuatorNumber.Actuator5:
                case ActuatorNumber.MultipleActuator1Actuator5:
                    limitSwitch = (actuationType == ActuationType.Push) ? ActuatorBitField.PushLimitActuator1 : ActuatorBitField.RetractLimitActuator1;
                    break;
                case ActuatorNumber.Actuator2:
                case ActuatorNumber.Actuator6:
                case ActuatorNumber.MultipleAny + ActuatorNumber.Actuator6:
                case ActuatorNumber.MultipleActuator2Actuator6:
                    limitSwitch = (actuationType == ActuationType.Push) ? ActuatorBitField.PushLimitActuator2 : ActuatorBitField.RetractLimitActuator2;
                    break;
                case ActuatorNumber.Actuator3:
                case ActuatorNumber.Actuator7:
                case ActuatorNumber.MultipleAny + ActuatorNumber.Actuator7:
                case ActuatorNumber.MultipleActuator3Actuator7:
                    limitSwitch = (actuationType == ActuationType.Push) ? ActuatorBitField.PushLimitActuator3 : ActuatorBitField.RetractLimitActuator3;
                    break;
                case ActuatorNumber.Actuator4:
                case ActuatorNumber.Actuator8:
                case ActuatorNumber.MultipleAny + ActuatorNumber.Actuator8:
                case ActuatorNumber.MultipleActuator4Actuator8:
                    limitSwitch = (actuationType == ActuationType.Push) ? ActuatorBitField.PushLimitActuator4 : ActuatorBitField.RetractLimitActuator4;
                    break;
                default:
                    throw new NotSupportedException(string.Format(Resources.CanActuatorCommands_GetActuatorLimitSwitchByte_Actuator_module__0__is_not_supported, actuatorNumber));
            }
            return limitSwitch;
        }

        /// <summary>
        /// Returns the correct drive state for the start and ending state of a an actuation of a certain actuator type.
        /// </summary>
        /// <param name="actuatorType">The type of the actuator</param>
        /// <param name="actuationType">The action</param>
        /// <param name="startState">Weather the state is used for the start or ending state</param>
        internal static byte GetActuatorDriveStateByte(ActuatorType actuatorType, ActuationType actuationType, bool startState)
        {
            byte driveState = 0;

            // Dual actuators always use the precedence states, at the start and at the end.
            var precedenceDrive = startState || actuatorType == ActuatorType.Dual;

            switch (actuatorType)
            {
                case ActuatorType.Pneumatic:
                case ActuatorType.Dual:
                    if (precedenceDrive)
                    {
                        driveState = (actuationType == ActuationType.Push) ? PneumaticActuatorDriveState.PushPrecedence : PneumaticActuatorDriveState.RetractPrecedence;
                    }
                    else
                    {
                        driveState = (actuationType == ActuationType.Push) ? PneumaticActuatorDriveState.Push : PneumaticActuatorDriveState.Retract;
                    }
                    break;
                case ActuatorType.HighCapacityPneumatic:
                case ActuatorType.GrainGaugePneumatic:
                    // These types use the DC drive states, with no start or end distinction.
                    driveState = (actuationType == ActuationType.Push) ? DcActuatorDriveState.Push : DcActuatorDriveState.Retract;
                    break;
                case ActuatorType.Electromechanical:
                case ActuatorType.Hydraulic:
                case ActuatorType.WiperMotor:
                    // For pulse-driven types, Push maps to PulseRetract and Retract to PulsePush.
                    if (!startState)
                    {
                        driveState = PulseActuatorDriveState.Active;
                    }
                    else
                    {
                        driveState = (actuationType == ActuationType.Push) ? PulseActuatorDriveState.PulseRetract : PulseActuatorDriveState.PulsePush;
                    }
                    break;
            }
            // Any type not listed yields 0.
            return driveState;
        }
        #endregion
    }
}
