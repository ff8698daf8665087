/*
 * Represents one addressed hardware node reached through a shared VCG communication object. Its
 * constructor builds the node's kernel and PDO commands, most of them bound to its address. Each
 * one is registered through the base RegisterCommand, which puts it in the device-wide registry.
 * Firmware version and boot-loader state are read through the registered firmware-info command.
 */
using System;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.VCG.Commands;

namespace ELBELIA.Devices.VCG
{
    public class VCGHardwareModule : VCGModule
    {
        public VCGHardwareModule(IVCGCommunication communication, string moduleName, byte address) : base(communication, moduleName)
        {
            Address = address;
            // Each command is registered as soon as it is built, so handler commands are activated
            // in the processor, if there is one, during construction.
            ModuleInfo = RegisterCommand(new ModuleInfoKernelCommand(this, address));
            DiagnosticInfo = RegisterCommand(new DiagnosticKernelCommand(this, address));
            FirmwareInfo = RegisterCommand(new FirmwareInfoKernelCommand(this, address));
            Heartbeat = RegisterCommand(new HeartbeatKernelCommand(this));
            Errors = RegisterCommand(new ModuleErrorPdoCommand(this, address));
            Tpdo4 = RegisterCommand(new Tpdo4KernelCommand(this, address));
            ResetNode = RegisterCommand(new ResetNodeCommand(this));
        }

        public override void RefreshSettings()
        {
            // Only the two DSP node ids refresh through the base path; every other address logs a
            // message and returns without reading settings.
            if (Address != VCG.DspNodeId && Address != VCG.Dsp2NodeId)
            {
                Logger.Debug(ModuleName + " settings won't be automatically refreshed because it is a hardware module managed by the VCG");
                return;
            }
            base.RefreshSettings();
        }

        public byte Address { get; }

        public override ELBELIA.Devices.DeviceProperties.IDescriptionProvider DescriptionProvider => null;

        public ModuleInfoKernelCommand ModuleInfo { get; }

        public FirmwareInfoKernelCommand FirmwareInfo { get; }

        public DiagnosticKernelCommand DiagnosticInfo { get; }

        public HeartbeatKernelCommand Heartbeat { get; }

        public ModuleErrorPdoCommand Errors { get; }

        public FirmwareVersion FirmwareVersion => FirmwareInfo.Version.Value;

        public Tpdo4KernelCommand Tpdo4 { get; }
        public bool IsInBootLoader => FirmwareInfo.IsInBootLoader;
        public ResetNodeCommand ResetNode { get; }
    }
}
