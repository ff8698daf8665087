using ELBELIA.Devices.Commands;

namespace ELBELIA.Devices.HM800.Commands.Executors
{
    /// <summary>The kernel commands the firmware updater drives a module's bootloader with.</summary>
    public interface IHM800FirmwareKernelCommandExecutor
    {
        string ModuleName { get; }

        CommandExecutionState EnableFirmwareUpdateMode();

        CommandExecutionState SignalFirmwareReadiness();

        CommandExecutionState SendFirmwareFrame(byte[] frame);

        IDeviceCommandResult RetreiveBuildInfoLegacy(DeviceCommandCallback callback);
    }

    /// <summary>Marks the executors a gate actuator drives its actuator through.</summary>
    public interface IGateActuatorCommandExecutor
    {
    }
}
