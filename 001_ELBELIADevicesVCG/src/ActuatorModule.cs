/*
 * Represents a VCG hardware module whose address must have an upper nibble of 0100 (0x40–0x4F),
 * and derives a one-based module number from that address. The constructor registers a
 * system-settings command, enables the debug-streaming diagnostic setting and registers it as
 * advanced, then replaces the base heartbeat command with an actuator-specific one. Settings
 * refresh is handed to VCGDevice.RefreshSettings.
 */
using System;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Devices.VCG.Emulator;
using ELBELIA.Devices.VCG.P31;

namespace ELBELIA.Devices.VCG
{
    public class ActuatorModule : VCGHardwareModule, IActuatorModule
    {
        public ActuatorModule(IVCGFirmwareDevice firmwareDevice, string moduleName, byte address)
            : base(firmwareDevice, moduleName, address)
        {
            // Masking with 0xF0 keeps only the upper nibble, so 0x40 through 0x4F pass and 0x3F or
            // 0x50 throw.
            if ((address & 0xF0) != 0b0100_0000)
            {
                throw new ArgumentOutOfRangeException(nameof(address));
            }

            // For example, address 0x42 gives 0x42 - 0x40 + 1 = 3.
            ModuleNumber = Address - 0b0100_0000 + 1;
            SystemSettings = RegisterCommand(new ActuatorModuleSystemSettingsCommand(this, address));

            DiagnosticInfo.DebugStreamingEnable.Advanced = true;
            DiagnosticInfo.DebugStreamingEnable.IsEnabled = true;
            RegisterSetting(DiagnosticInfo.DebugStreamingEnable, DiagnosticInfo.DebugStreamingEnable.PropertyGroup);

            UnregisterCommand(base.Heartbeat);
            base.Heartbeat.Reset();
            base.Heartbeat = RegisterCommand(new ActuatorModuleHeartbeatCommand(this, firmwareDevice));
        }

        public int ModuleNumber { get; }

        public new ActuatorModuleHeartbeatCommand Heartbeat
        {
            // The constructor stored an ActuatorModuleHeartbeatCommand in base.Heartbeat; any
            // other type there would make this cast throw InvalidCastException.
            get => (ActuatorModuleHeartbeatCommand)base.Heartbeat;
        }

        public ActuatorModuleSystemSettingsCommand SystemSettings { get; }

        public override void RefreshSettings()
        {
            VCGDevice.RefreshSettings(this, CommandProcessor, Logger, NotifyWarningOccurred, null);
        }
    }
}
