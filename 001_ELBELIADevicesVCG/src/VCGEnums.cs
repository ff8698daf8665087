namespace ELBELIA.Devices.VCG
{
    /// <summary>The system type stored in the gateway (SystemSettings GrainGageSystemType).</summary>
    public enum GrainGageType
    {
        Unknown = 0,
        Undetected = Unknown,
        Classic = 1,
        Single = 2,
        Twin = 3,
        Triple = 4,
        Stationary = 5,
        ELWS = 6,
        Generic = 7,
        // System types the chamber calibration and the diagnostics tell apart.
        H2 = 8,
        TwoSensor = 9,
        FourSensor = 10,
        FourSensorAdvanced = 11,
        IHM = 12,
        IHM2 = 13,
        HM809 = 14,
        M800 = 15,
        H2Trac = 16,
        MultiGrain = 17,
        MultiGrainCement = 18,
        ChamberM3 = 19,
        UnloaderM3Chamber = 20,
        SI = 21,
        ASD = 22
    }

    /// <summary>The moisture sensor the gateway reports (SystemInfo MoistureSensorType).</summary>
    public enum MoistureSensorType
    {
        None = 0,
        EM = 1,
        SCiO = 2,
        SCIO = SCiO,
        NotConnected = 3
    }

    /// <summary>The gateway's collection mode (RPDO1 / TPDO1 byte 2).</summary>
    public enum GatewayCollectionMode : byte
    {
        Plot = 0,
        Strip = 1,
        Harvest = Strip,
        Glean = 2
    }

    /// <summary>The gateway's state machine state (TPDO1 byte 3).</summary>
    public enum StateMachineState : byte
    {
        Idle = 0,
        Initializing,
        Ready,
        Filling,
        Weighing,
        Measuring,
        Evacuating,
        Halted,
        Calibrating
    }

    /// <summary>Actuator state as reported by the modules.</summary>
    public enum VCGActuatorState : byte
    {
        Unknown = 0,
        Open = 1,
        Close = 2,
        Opening = 3,
        Closing = 4,
        OpenFail = 5,
        CloseFail = 6
    }

    /// <summary>The role the gateway maps an actuator to.</summary>
    public enum ActuatorRole
    {
        Undefined = 0,
        None,
        TopGate,
        BottomGate,
        Separator,
        Isolation,
        Evacuation,
        LeftHopper,
        RightHopper,
        RightHopper1,
        Right2Hopper,
        Diverter,
        Aux,
        Other
    }

    /// <summary>VCG actuator types (ActuatorSettings ActuatorType 0-4).</summary>
    public enum ActuatorType
    {
        None = 0,
        Pneumatic = 1,
        ReversePnuematic = 2,
        Dual = 3,
        Electromechanical = 4,
        Kernel,
        NoIsolation,
        NotConfigured
    }

    /// <summary>Isolation gate rest position (SystemSettings IsolationGateMode).</summary>
    public enum IsolationGateMode
    {
        NormallyClosed = 0,
        NormallyOpen = 1
    }

    /// <summary>Values written to the moisture sensor's command sub-index.</summary>
    public enum MoistureSensorSdoFunction
    {
        ResetCommand = 1
    }

    /// <summary>Connection status of an actuator module (TPDO4 ModuleStatus byte 3).</summary>
    public enum ModuleStatus : byte
    {
        Unknown = 0,
        Present = 1,
        Communicating = 2,
        Connected = 3,
        Timedout = 4
    }

    /// <summary>The kind of node, from the high nibble of its address.</summary>
    public enum CopleyModuleType
    {
        HydraulicCommand = 0x30,
        Analog = 0x40
    }

    /// <summary>Observer numbers carried in cycle events (left / right side).</summary>
    public static class VCGObserver
    {
        public const int Left = 1;
        public const int Right = 2;
    }

    /// <summary>Module error ids carried by a module's error PDO.</summary>
    public enum VcgModuleErrors : ushort
    {
        Error_Free = 0,
        RXOverrun
    }

    /// <summary>
    /// Keys of the gateway commands that are not SDO or kernel commands; they sit above the SDO
    /// commands' keys (4 to 26) so that one registry holds both.
    /// </summary>
    public enum H2VCGCommandKeys
    {
        MelbevoHeartBeat = 0x100,
        Rpdo1,
        Tpdo1,
        Tpdo2,
        Tpdo4,
        RemoteEnter,
        ActuatorModules,
        Calibration,
        ResetNode,
        RawData
    }

    /// <summary>An actuator module and its reported status.</summary>
    public class ActuatorModuleStatus
    {
        public ActuatorModuleStatus(int moduleNumber, byte address, ModuleStatus status, ModuleStatus previousStatus)
        {
            ModuleNumber = moduleNumber;
            Address = address;
            Status = status;
            PreviousStatus = previousStatus;
        }

        public int ModuleNumber { get; }
        public byte Address { get; }
        public ModuleStatus Status { get; }
        public ModuleStatus PreviousStatus { get; }
    }
}
