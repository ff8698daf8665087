/*
 * Hard-resets a node over CAN and takes the next status report from the expected node as the sign
 * it is back up. AwaitBootup waits for such a report without sending a reset.
 */
using System;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800;

namespace ELBELIA.ServiceApp.Commands
{
    public class LegacyResetCommand : ServiceVCGCommand
    {
        private byte _expectedNodeID;

        public LegacyResetCommand(ModuleInterface module)
            : base(1, module)
        {
            ReceiverNodeId = 0;
        }

        protected internal override CanData SendData { get; }

        protected override CanCommandType Type => CanCommandType.Normal;

        public override bool IsHandler => true;

        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            if (!IsPending) return;

            if (args.Data.Sender == _expectedNodeID &&
                (args.Data.CommandId & 0x7F) == CanKernelCommandIds.StatusReport)
            {
                args.Handled = true;
                CompleteCommand(false);
            }
        }

        public IDeviceCommandResult ExecuteReset(byte? address = null, byte? expectedNodeId = null)
        {
            // The expected sender falls back to the target address, then to the module address.
            // For example, ExecuteReset(5) waits for node 5, while ExecuteReset(5, 7) resets node
            // 5 and waits for node 7.
            _expectedNodeID = expectedNodeId ?? address ?? Module.Address;

            var data = new CanData(CanKernelCommandIds.ResetHard, address ?? Module.Address, Array.Empty<byte>());
            return Send(false, CanCommandType.Normal, data, 5000);
        }

        public IDeviceCommandResult AwaitBootup(int timeout = 5000)
        {
            var result = new DeviceCommandResult(CommandKey);
            // The match uses the node set by the last ExecuteReset, or 0 if none has run.
            AddPendingResult(result);
            TimeoutProvider.Start(timeout);

            return result;
        }
    }
}
