using System;

namespace ELBELIA.Devices.VCG.Emulator
{
    /// <summary>Whether an emulated node answers packets.</summary>
    public enum RunState
    {
        Stopped,
        Running
    }

    /// <summary>An emulated CAN node of an <see cref="Emulator"/>.</summary>
    public interface IEmulatorModule : IDisposable
    {
        byte Address { get; }
        string Name { get; }
        void ProcessPacket(CanData data);
        void Reset(bool isHardReset);
    }
}

namespace ELBELIA.Devices.VCG.Emulator.H2
{
    /// <summary>The calibration the emulated gateway runs (RPDO3 / TPDO3 subindex).</summary>
    public enum CalibrationMode
    {
        Weight = 1,
        Chamber = 2,
        TestWeight = 3,
        SlopeAndMotion = 5,
        ScioSelfTest = 6
    }

    /// <summary>What an emulated actuator is told to do.</summary>
    public enum ActuatorCommand
    {
        Open,
        Close,
        Cycle
    }

    /// <summary>Tilt and orientation hints for the emulated DSP.</summary>
    public enum H2EmulatorHint
    {
        None,
        TiltForward,
        TiltBack,
        TiltLeft,
        TiltRight,
        ModuleForward,
        ModuleBack,
        ModuleLeft,
        ModuleRight,
        ModuleUp,
        ModuleDown
    }
}
