/*
 * Handles a module's kernel diagnostic-info SDO replies. The constructor registers a
 * streaming-enable setting, which is kept only for two protocol nodes, and three read-only
 * diagnostic properties. ProcessSdoReply routes each reply by sub-index. It stores the diagnostic
 * flags and streaming state, and logs crash details only while some flag is set. Then it marks the
 * reply handled and completes the pending command. The flags reply therefore has to arrive before
 * the crash task or counter replies if those are to be logged.
 */
using static ELBELIA.Devices.VCG.VCG;
using System;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.VCG.DeviceProperties;
using ELBELIA.Devices.VCG.Properties;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    public class DiagnosticKernelCommand : SDOCommand<IVCGModule, Sdo.DiagnosticInfo>
    {
        public DiagnosticKernelCommand(IVCGModule module, byte address) : 
            base(Sdo.DiagnosticInfoIndex, VCG.GetKernelCommandKey(address, Sdo.DiagnosticInfoIndex), module)
        {
            // The same address also forms the command key passed to the base constructor, so the
            // key and the receiving node stay paired.
            ReceiverNodeId = address;

            // The setting has no value-to-bytes converter and no validator, and it is shown
            // through a yes/no formatter; its description appends the module's display name.
            DebugStreamingEnable =
                RegisterSetting<bool>(Sdo.DiagnosticInfo.DiagnosticStreamingEnabled, nameof(DebugStreamingEnable),
                    Resource.Debug_Streaming_Enabled_DisplayName,
                    Resources.DiagnosticKernelCommand_DiagnosticKernelCommand_Enables_VCG_Debug_Streaming_Messages_for_the_ + module.DisplayName,
                    VCGPropertyGroups.SystemSettings, (Func<bool, byte[]>) null, false, (DevicePropertyValueValidator) null,
                    new YesNoBooleanFormatter(), (DevicePropertyUnits) null, false) as DeviceSetting<bool>;
            DebugStreamingEnable.SortOrder = 0xFF;

            // Only the machine-interface and system-messaging nodes keep the setting. For any
            // other address it is disabled and unregistered from the module when the module is a
            // ComponentContainer, but the property object still exists, so a streaming reply can
            // still set it.
            switch (address)
            {
                case VCG.ProtocolNodeMachineInterface:
                case VCG.ProtocolNodeSystemMessaging:
                    break;
                default:
                    DebugStreamingEnable.IsEnabled = false;
                    (module as ComponentContainer)?.UnregisterSetting(DebugStreamingEnable);
                    break;
            }

            DiagnosticFlags = RegisterProperty<DiagnosticFlag>(Sdo.DiagnosticInfo.DiagnosticFlags, nameof(DiagnosticFlags), defaultValue: DiagnosticFlag.None);
            CrashTask = RegisterProperty<int>(Sdo.DiagnosticInfo.CrashTask, nameof(CrashTask), defaultValue:0);
            CrashProgramCounter = RegisterProperty<int>(Sdo.DiagnosticInfo.CrashProgramCounter, nameof(CrashProgramCounter), defaultValue:0);
        }

        public DeviceProperty<int> CrashProgramCounter { get; }

        public DeviceProperty<int> CrashTask { get; }

        public DeviceProperty<DiagnosticFlag> DiagnosticFlags { get; }

        public DeviceSetting<bool> DebugStreamingEnable { get; }

        /// <summary>
        /// A bit set, so None (0) means no diagnostic condition; any nonzero value enables the
        /// crash logging below.
        /// </summary>
        [Flags]
        public enum DiagnosticFlag
        {
            None = 0,
            UnexpectedResetOccurred = 1,
        }

        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            switch ((Sdo.DiagnosticInfo) args.Data.SubIndex)
            {
                case Sdo.DiagnosticInfo.DiagnosticFlags:
                    // Only the first data byte is read; for example 0x01 becomes
                    // UnexpectedResetOccurred and triggers the warning.
                    DiagnosticFlags.TrySetValue((DiagnosticFlag) args.Data.Data[0], false, true);
                    if (DiagnosticFlags.Value != DiagnosticFlag.None)
                    {
                        Logger.Warn("Current diagnostic flags: " + DiagnosticFlags);
                    }

                    break;

                
                case Sdo.DiagnosticInfo.CrashTask:
                    var task = args.Data.Data[0];
                    // The task ID comes from the first byte only and is logged just when it is
                    // nonzero and a flag from an earlier flags reply is still set.
                    if (task > 0 && DiagnosticFlags.Value != DiagnosticFlag.None)
                    {
                        Logger.Warn($"Crash task ID: {task}");
                    }

                    break;

                case Sdo.DiagnosticInfo.CrashProgramCounter:
                    var counter = args.Data.Data[0];
                    if (counter > 0 && DiagnosticFlags.Value != DiagnosticFlag.None)
                    {
                        Logger.Warn($"Crash counter: {counter}");
                    }

                    break;
                case Sdo.DiagnosticInfo.DiagnosticStreamingEnabled:
                    // All four bytes are read as a little-endian 32-bit value, and any nonzero
                    // value means enabled; for example 01 00 00 00 gives true.
                    DebugStreamingEnable.TrySetValue(EndianAwareBitConverter.ToInt32(args.Data.Data, 0, Endianness.LittleEndian) != 0, true, false);
                    break;
                default:
                    // An unknown sub-index returns before the reply is marked handled or the
                    // command is completed.
                    Logger.Error("Unknown Kernel Diagnostic Info sub index: " + args.Data.SubIndex);
                    return;
            }

            args.Handled = true;
            CompleteCommand();
        }
    }
}
