using System;

namespace ELBELIA.Devices.HM800
{
    /// <summary>What an analog tare command tares.</summary>
    public enum TareOption
    {
        All,
        Weight,
        Moisture,
        LevelDetects,
    }

    /// <summary>Which level detects trip a cycle; the sides combine as flags.</summary>
    [Flags]
    public enum TripTrigger
    {
        None = 0,
        Disabled = 0,
        Left = 1,
        Right = 2,
        LeftOrRight = Left | Right,
        Right2 = 4,
        Weight = 8,
    }

    /// <summary>Error flags of a weight reading.</summary>
    [Flags]
    public enum WeightErrorStatus
    {
        None = 0,
        TareWarning = 0x01,
    }

    /// <summary>Error flags of a moisture reading.</summary>
    [Flags]
    public enum MoistureErrorStatus
    {
        None = 0,
        TareWarning = 0x01,
    }

    public static class MoistureErrorStatusExtensions
    {
        public static bool IsSet(this MoistureErrorStatus current, MoistureErrorStatus statuses) => (current & statuses) == statuses;
    }

    /// <summary>The grain gage system an analog module is set up for (byte 1 of its settings).</summary>
    public enum GrainGageSystem : byte
    {
        Classic = 1,
        HCGGSingle = 2,
        HCGGTwin = 3,
        SingleH2 = 4,
        TwinH2 = 5,
        TripleH2 = 6,
        MiniH2 = 7,
        GHMForage = 8,
        GHMForageSub = 9,
    }

    /// <summary>Bit 1 of the analog settings' system control byte.</summary>
    public enum AnalogOptimization
    {
        Speed = 0,
        Accuracy = 1,
    }

    /// <summary>Byte 1 of a firmware update reply.</summary>
    public enum BootloaderMode : byte
    {
        NotInBootloader = 0,
        WaitingForFirmware = 1,
        ReceivingFirmware = 2,
    }

    /// <summary>Control byte 2 of the stop/go light command.</summary>
    public enum StopGoLightColor
    {
        Red = 0,
        Green = 1,
    }

    /// <summary>Control byte 1 of the stop/go light command.</summary>
    public enum StopGoLightState
    {
        Solid = 0,
        Blinking = 1,
    }

    public enum AnalogWeightCalibrationStep
    {
        CalibrateAccelerometer,
        AccelerometerFinish,
        EmptyBucketCalibrate,
        FirstSideCalibrate,
        SecondSideCalibrate,
        ThirdSideCalibrate,
        WeightFinish,
    }

    public enum TestWeightCalibrationStep
    {
        CalibrateAccelerometer,
        AccelerometerFinish,
        EmptyCupCalibrate,
        WeightedCupCalibrate,
        WeightFinish,
    }

    /// <summary>Bit positions of an actuator's feature byte.</summary>
    public enum ActuatorFeatures
    {
        LimitSwitchOnAction = 7,
        LimitSwitchOnMotion = 6,
    }

    public static class MotorType
    {
        /// <summary>The key of the motor commands of every actuator.</summary>
        public const int All = (int)ActuatorCommandKey.Pulse;
    }
}

namespace ELBELIA.Devices.HM800.Modules
{
    /// <summary>Weight streaming rate of a DSP module.</summary>
    public enum DspStreamingRate : byte
    {
        Off = 0,
        OneHertz = 1,
        TwoHertz = 2,
        ThreeHertz = 3,
        FourHertz = 4,
        FiveHertz = 5,
        FiveHz = FiveHertz,
        TenHertz = 10,
        TwentyHertz = 20,
    }
}
