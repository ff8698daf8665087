/*
 * Performs a factory reset through an SDO write and then waits for the module to reboot.
 * ExecuteReset sends the write without expecting a reply. It then uses the module's heartbeat
 * command to wait for a BootUp state within 5 seconds, then for a PreOperational state within a
 * further 2 seconds. If either wait runs out, the returned result fails with a TimeoutException.
 */
using System;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.VCG;
using ELBELIA.Devices.VCG.VCG.Sdo;
using JS.Common;

namespace ELBELIA.Samples.Commands
{
    public class FactoryResetCommand : StandaloneSDOCommand<CanSettings>, IFactoryResetCommand
    {
        /// <summary>
        /// Kept so ExecuteReset can reach VcgCommands.Heartbeat and wait on it.
        /// </summary>
        private readonly ModuleInterface _module;

        public FactoryResetCommand(ModuleInterface module)
            : base(0x5100, 17, module)
        {
            _module = module;

            // SDO is always node ID + 2 on ELBELIA systems.
            ReceiverNodeId = (byte)(module.Address + 2);
        }

        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            // Replies on any other subindex are left unhandled and do not complete the command.
            if (args.Data.SubIndex == 3)
            {
                args.Handled = true;
                CompleteCommand();
            }
        }

        public IDeviceCommandResult ExecuteReset()
        {
            var result = new DeviceCommandResult(CommandKey);

            Task.Run(async () =>
            {
                var data = CanData.CreateSdoRequest(true, 0x5100, 3, ReceiverNodeId, EndianAwareBitConverter.GetBytes(0x2227, Endianness.Little));

                Logger.Info("Executing factory reset.");

                // The send result is never waited on; the restart is detected only through
                // heartbeats.
                Send(false, CanCommandType.NoReply, data);

                if (!await _module.VcgCommands.Heartbeat.AwaitNext(NodeState.BootUp, TimeSpan.FromMilliseconds(5000)))
                {
                    var ex = new TimeoutException("Timeout waiting for module to restart after factory reset.");
                    result.Complete(ex);
                    return;
                }

                // This timeout starts once BootUp has been seen, so the whole wait can last up to
                // about 7 seconds.
                if (!await _module.VcgCommands.Heartbeat.AwaitNext(NodeState.PreOperational, TimeSpan.FromMilliseconds(2000)))
                {
                    var ex = new TimeoutException("Timeout waiting for module to restart after factory reset.");
                    result.Complete(ex);
                    return;
                }

                result.Complete();
            });

            return result;
        }
    }
}
