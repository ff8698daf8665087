/*
 * Holds the module-information properties of the VCG module at one node address and fills them
 * from SDO replies. The constructor derives the command key from the address and the
 * ModuleInfoIndex, and registers the two serial-number parts as text info properties.
 * ProcessSdoReply decodes each reply by its sub-index: serial parts as UTF-8 text, and revisions
 * and node id as 32-bit integers. A reply on the Reset sub-index marks the reply handled and
 * completes the command.
 */
using System;
using System.Text;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG.Properties;
using static ELBELIA.Devices.VCG.VCG.Sdo;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    /// Query information for the kernel
    /// </summary>
    public class ModuleInfoKernelCommand : SDOCommand<IVCGModule, ModuleInfo>
    {
        public ModuleInfoKernelCommand(IVCGModule module, byte address) : base(ModuleInfoIndex, VCG.GetKernelCommandKey(address, ModuleInfoIndex), module)
        {
            ReceiverNodeId = address;
            SerialNumberPart1 = RegisterProperty<string>(ModuleInfo.SerialNumberPart1, nameof(SerialNumberPart1), ELBELIA.Devices.VCG.Properties.Resources.ModuleInfoKernelCommand_ModuleInfoKernelCommand_Serial_Number_Part_1,
                valueFormatter: new TextValueFormatter()).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);
            SerialNumberPart2 = RegisterProperty<string>(ModuleInfo.SerialNumberPart2, nameof(SerialNumberPart2), ELBELIA.Devices.VCG.Properties.Resources.ModuleInfoKernelCommand_ModuleInfoKernelCommand_Serial_Number_Part_2,
                valueFormatter: new TextValueFormatter()).AsInfo(ReservedPropertyGroupings.GatewayInfoGrouping);
        }

        public DeviceSetting<bool> DebugStreamingEnable { get; }
        public DeviceProperty<string> SerialNumberPart1 { get; }
        public DeviceProperty<string> SerialNumberPart2 { get; }
        public DeviceProperty<int> PCBRevision { get; }
        public DeviceProperty<int> BOMRevision { get; }
        public DeviceProperty<int> NodeId { get; }

        /// <summary>
        /// The parts are joined before trimming, so for example "AB12" and "34 " give "AB1234".
        /// </summary>
        public string SerialNumber => (SerialNumberPart1.Value + SerialNumberPart2.Value).Trim();

        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            switch ((ModuleInfo)args.Data.SubIndex)
            {
                case ModuleInfo.SerialNumberPart1:
                    // NUL padding in the payload is stripped after the whitespace trim; for
                    // example "AB12\0\0\0\0" becomes "AB12".
                    SerialNumberPart1.TrySetValue(Encoding.UTF8.GetString(args.Data.Data).Trim().Trim('\0'));
                    break;

                case ModuleInfo.SerialNumberPart2:
                    SerialNumberPart2.TrySetValue(Encoding.UTF8.GetString(args.Data.Data).Trim().Trim('\0'));
                    // Logged on the second part because SerialNumber joins both parts, and part 1
                    // is expected to have arrived already.
                    Logger.Debug("Received DSP serial " + SerialNumber);
                    break;

                case ModuleInfo.PcbRevision:
                    // The integer is read from the start of the payload, at offset 0.
                    PCBRevision.TrySetValue(EndianAwareBitConverter.ToInt32(args.Data.Data, 0));
                    break;

                case ModuleInfo.BomRevision:
                    BOMRevision.TrySetValue(EndianAwareBitConverter.ToInt32(args.Data.Data, 0));
                    break;

                case ModuleInfo.NodeId:
                    NodeId.TrySetValue(EndianAwareBitConverter.ToInt32(args.Data.Data, 0));
                    break;

                case ModuleInfo.Reset:
                    args.Handled = true;
                    CompleteCommand();
                    break;
                default:
                    // A sub-index outside the handled cases throws instead of being ignored.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
