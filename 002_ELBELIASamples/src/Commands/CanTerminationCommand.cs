/*
 * Reads and writes a module's CAN termination flag over SDO, addressed to the module's own node.
 * RetrieveTerminationEnabled issues a read, and the reply arrives in ProcessSdoReply, which
 * decodes the flag into TerminationEnabled and completes the command. StoreTerminationEnabled sets
 * the property and writes 1 or 0.
 */
using ELBELIA.Devices;
using ELBELIA.Devices.VCG.VCG.Sdo;
using JS.Common;

namespace ELBELIA.Samples.Commands
{
    public class CanTerminationCommand : StandaloneSDOCommand<ModuleInfo>
    {
        public CanTerminationCommand(ModuleInterface module) : base(SDOCommand.CommandWord.Upload, SDOCommand.CommandWord.Upload, module)
        {
            ReceiverNodeId = module.Address;
        }

        public bool TerminationEnabled { get; set; }

        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            // Replies for other sub-indexes are left unhandled, and the command stays open.
            if (args.Data.SubIndex == (byte)ModuleInfo.TerminationEnabled)
            {
                // The payload is read as a little-endian 32-bit integer at offset 0, and any
                // non-zero value counts as enabled.
                TerminationEnabled = EndianAwareBitConverter.ToInt32(args.Data.Data, 0, Endianness.Little) != 0;

                args.Handled = true;
                CompleteCommand(false);
            }
        }

        public IDeviceCommandResult RetrieveTerminationEnabled()
        {
            return Read(ModuleInfo.TerminationEnabled);
        }

        public IDeviceCommandResult StoreTerminationEnabled(bool value)
        {
            TerminationEnabled = value;
            return Write(value ? 1 : 0, ModuleInfo.TerminationEnabled);
        }
    }
}
