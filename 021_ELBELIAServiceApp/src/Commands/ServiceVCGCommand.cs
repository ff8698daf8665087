/*
 * Base for service commands tied to one module: it keeps the module and, when the module's address
 * changes, shifts the command's receiver node ID by the same amount.
 */
using ELBELIA.Devices.VCG.Commands;

using JS.Common;

namespace ELBELIA.ServiceApp.Commands
{
    public abstract class ServiceVCGCommand : VCGCommand
    {
        protected ServiceVCGCommand(int commandKey, ModuleInterface module)
            : base(commandKey, module)
        {
            Module = module;
            module.AddressChanged += HandleAddressChange;
        }

        public ModuleInterface Module { get; }

        private void HandleAddressChange(object sender, ValueChangedEventArgs<byte> args)
        {
            // A zero receiver ID is left unchanged; otherwise the offset is kept, e.g. receiver
            // 0x25 with the address moving from 0x20 to 0x30 becomes 0x35, and the byte cast wraps
            // sums past 255.
            if (ReceiverNodeId != 0)
            {
                ReceiverNodeId = (byte)(ReceiverNodeId + args.NewValue - args.OldValue);
            }
        }
    }
}
