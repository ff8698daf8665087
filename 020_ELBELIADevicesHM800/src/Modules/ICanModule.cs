using System;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800.Commands.Executors;

namespace ELBELIA.Devices.HM800.Modules
{
    /// <summary>A module on the CAN bus, registered with the reply dispatcher under its address.</summary>
    public interface ICanModule : IDeviceModule
    {
        byte Address { get; }

        bool ConnectionAvailable { get; set; }

        IModuleCommandExecutor CommandExecutor { get; }

        string ModuleName { get; }

        void ResetCommands();
    }

    /// <summary>An HM800 module with a kernel: identity, resets and firmware updates.</summary>
    public interface IHM800Module : ICanModule
    {
        void StopFirmwareUpdate();
    }

    /// <summary>The DSP module of an H2 gauge as its device and the firmware installers see it.</summary>
    public interface IDspModule : IHM800Module
    {
        Version DspFirmwareVersion { get; }

        Version M2FirmwareVersion { get; }

        DspStreamingRate CollectionWeightStreamingRate { get; set; }

        IDeviceCommandResult RetrieveDspFirmwareVersion(DeviceCommandCallback callback);

        IDeviceCommandResult RetrieveM2FirmwareVersion(DeviceCommandCallback callback);

        IDeviceCommandResult CheckTestWeightTare(DeviceCommandCallback callback = null);

        IDeviceCommandResult ResetTestWeightSettings(DeviceCommandCallback callback = null);

        IDeviceCommandResult RetrieveTestWeightData(DeviceCommandCallback callback = null);

        IDeviceCommandResult RetrieveTestWeightSettings(DeviceCommandCallback callback = null);

        IDeviceCommandResult StoreTestWeightSettings(DeviceCommandCallback callback = null);

        IDeviceCommandResult TareTestWeight(DeviceCommandCallback callback = null);
    }
}

namespace ELBELIA.Devices.HM800.Modules
{
    /// <summary>An actuator module on the CAN bus.</summary>
    public interface IActuatorModule : ICanModule
    {
    }
}
