/*
 * Reads and writes a module's termination flag through SDO object 0x3000, sent to the module's own
 * node address. A read's answer arrives in ProcessSdoReply, which reads the little-endian 32-bit
 * value as enabled when it is nonzero and then completes the command.
 */
using ELBELIA.Devices;
using ELBELIA.Devices.Commands;
using static ELBELIA.Devices.VCG.VCG.Sdo;
using JS.Common;
using ELBELIA.Devices.VCG;

namespace ELBELIA.ServiceApp.Commands
{
    public class CanTerminationCommand : StandaloneSDOCommand<ModuleInfo>
    {
        public CanTerminationCommand(ModuleInterface module) : base(0x3000, 0x3000, module)
        {
            ReceiverNodeId = module.Address;
        }
        public bool TerminationEnabled { get; set; }
        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            // A reply for any other subindex is left unhandled, so the command stays pending and
            // other handlers can still take it.
            if (args.Data.SubIndex != (byte)ModuleInfo.TerminationEnabled) return;
            TerminationEnabled = EndianAwareBitConverter.ToInt32(args.Data.Data, 0, Endianness.Little) != 0;
            args.Handled = true;
            CompleteCommand();
        }

        public IDeviceCommandResult RetrieveTerminationEnabled()
        {
            return Read(ModuleInfo.TerminationEnabled);
        }

        public IDeviceCommandResult StoreTerminationEnabled(bool value)
        {
            // The property changes before the write is confirmed, so it holds the requested value
            // even if the write fails.
            TerminationEnabled = value;
            return Write(value ? 1 : 0, ModuleInfo.TerminationEnabled);

        }
    }
}
