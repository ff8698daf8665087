/*
 * Collects the byte constants the HM800 CAN commands are built from: command ids and parameters
 * aliased from the kernel and actuator command classes, reply timeouts, first module addresses,
 * limit switch bits, actuator numbers and drive states. All of them are compile-time constants. A
 * change to an aliased source value therefore reaches code using these names only after that code
 * is rebuilt.
 */
namespace ELBELIA.Devices.HM800.IO.Ports
{
    /// <summary>CAN command ids of the HM800 kernel and actuator commands.</summary>
    public static class CanCommandIds
    {
        public const byte ResetHard = CanKernelCommandIds.ResetHard;
        public const byte ResetSoft = CanKernelCommandIds.ResetSoft;
        public const byte EnableDfu = CanKernelCommandIds.EnableDfu;
        public const byte HandleFirmwareFrame = CanKernelCommandIds.HandleFirmwareFrame;
        public const byte SetNodeId = CanKernelCommandIds.SetNodeId;
        public const byte GetCanStatus = CanKernelCommandIds.GetCanStatus;
        public const byte GetHardwareId = CanKernelCommandIds.GetHardwareId;
        public const byte GetFirmwareBuildNumber = CanKernelCommandIds.GetFirmwareBuildNumber;
        public const byte GetFirmwareBuildTime = CanKernelCommandIds.GetFirmwareBuildTime;
        public const byte GetSerialNumber = CanKernelCommandIds.GetSerialNumber;

        public const byte ActuatorSetControl = Commands.ActuatorCommandIds.ControlCmdId;
        public const byte ActuatorSet = Commands.ActuatorCommandIds.ControlActuator;

        public enum EnableDfuParameters : byte
        {
            EnableBootloader = 1,
            IndicateFirmwareReadiness = 2,
        }

        public enum ActuatorSetControlParameters : byte
        {
            SetMode = Commands.ActuatorCommandIds.SetModeControlByte,
            GetMode = Commands.ActuatorCommandIds.GetModeControlByte,
        }

        public enum ActuatorControlSettingsParameters : byte
        {
            Get = Commands.ActuatorCommandIds.ActuatorRetrieveSettingsControl,
            Set = Commands.ActuatorCommandIds.ActuatorStoreSettingsControl,
        }
    }

    /// <summary>
    /// Example for TransitionTimeExtension: an actuator with a 2000 ms transition time gets 2000 +
    /// 1250 = 3250 ms for its reply, against 1250 ms for an ordinary command.
    /// </summary>
    public static class DeviceDefines
    {
        /// <summary>Milliseconds a module has to answer a command.</summary>
        public const int DefaultDeviceTimeout = 1250;

        /// <summary>Milliseconds added to an actuator's transition time for its reply.</summary>
        public const int TransitionTimeExtension = 1250;

        /// <summary>
        /// The numeric value of the accepted command code, for comparing with plain int exit codes.
        /// </summary>
        public const int SuccessExitCode = (int)HM800CommandCode.CommandAccepted;
    }

    public enum CanCommandError
    {
        /// <summary>
        /// Takes its value from the command code for an already pending reply, so the two compare
        /// equal after a cast.
        /// </summary>
        PendingCommand = HM800CommandCode.ResponseAlreadyPending,
    }

    public static class HardwareConstants
    {
        /// <summary>First address of each module type.</summary>
        public enum CanAddressRange : byte
        {
            UniversalTransformer = Modules.HM800ModuleAddresses.CanConverter,
            Console = Modules.HM800ModuleAddresses.Console,
            Analog = Modules.HM800ModuleAddresses.Analog,
            Actuator = Modules.HM800ModuleAddresses.Actuator1,
            BDS = Modules.HM800ModuleAddresses.BDSHybrid,
        }
    }

    /// <summary>Limit switch bits of the actuator control command; two bits per actuator.</summary>
    public static class ActuatorBitField
    {
        /// <summary>
        /// Actuator n owns bits 2(n-1) and 2(n-1)+1, with the push limit on the lower bit and the
        /// retract limit on the upper one; actuator 3, for example, gives 0x10 and 0x20. Bits
        /// combine with OR, so the push limit on actuator 1 plus the retract limit on actuator 4
        /// give 0x81.
        /// </summary>
        public const byte None = 0x00;
        public const byte PushLimitActuator1 = 0x01;
        public const byte RetractLimitActuator1 = 0x02;
        public const byte PushLimitActuator2 = 0x04;
        public const byte RetractLimitActuator2 = 0x08;
        public const byte PushLimitActuator3 = 0x10;
        public const byte RetractLimitActuator3 = 0x20;
        public const byte PushLimitActuator4 = 0x40;
        public const byte RetractLimitActuator4 = 0x80;
    }

    /// <summary>Actuator numbers of the actuator control command.</summary>
    public static class ActuatorNumber
    {
        public const byte Actuator1 = 1;
        public const byte Actuator2 = 2;
        public const byte Actuator3 = 3;
        public const byte Actuator4 = 4;
        public const byte Actuator5 = 5;
        public const byte Actuator6 = 6;
        public const byte Actuator7 = 7;
        public const byte Actuator8 = 8;
        /// <summary>
        /// Each pair value is 0x90 plus the lower actuator number, and its name pairs that actuator
        /// with the one four above; 0x93, for example, names actuators 3 and 7.
        /// </summary>
        public const byte MultipleAny = 0x80;
        public const byte MultipleActuator1Actuator5 = 0x91;
        public const byte MultipleActuator2Actuator6 = 0x92;
        public const byte MultipleActuator3Actuator7 = 0x93;
        public const byte MultipleActuator4Actuator8 = 0x94;
    }

    /// <summary>Drive states; the end states are the ones the actuate reply reports.</summary>
    public static class PneumaticActuatorDriveState
    {
        public const byte PushPrecedence = 0x01;
        public const byte RetractPrecedence = 0x02;
        /// <summary>
        /// Push and Retract swap values between pneumatic actuators (0x04, 0x05) and DC actuators
        /// (0x05, 0x04), so a raw drive state byte has to be read against the actuator's kind.
        /// </summary>
        public const byte Push = 0x04;
        public const byte Retract = 0x05;
    }

    public static class DcActuatorDriveState
    {
        public const byte Retract = 0x04;
        public const byte Push = 0x05;
    }

    public static class PulseActuatorDriveState
    {
        public const byte PulsePush = 0x02;
        public const byte PulseRetract = 0x03;
        public const byte Active = 0x06;
    }
}
