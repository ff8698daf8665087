/*
 * Restores a module's CAN settings to defaults and confirms that the module restarted by watching
 * its heartbeat. The restore-defaults request is sent to address + 2 without waiting for an SDO
 * reply. The task then waits up to 5 s for a BootUp heartbeat and then up to 2 s for
 * PreOperational. Either timeout fails the returned result with a TimeoutException.
 */
using System;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.VCG;
using static ELBELIA.Devices.VCG.VCG.Sdo;
using JS.Common;
using NodeState = ELBELIA.Devices.VCG.VCG.NodeState;

namespace ELBELIA.ServiceApp.Commands
{
    public class FactoryResetCommand : StandaloneSDOCommand<CanSettings>, IFactoryResetCommand
    {
        /// <summary>
        /// Kept so the task can reach this module's heartbeat command.
        /// </summary>
        private readonly ModuleInterface _module;

        public FactoryResetCommand(ModuleInterface module) : base(CanSettingsIndex, 18, module)
        {
            _module = module;
            ReceiverNodeId = (byte)(module.Address + 2);
        }

        public IDeviceCommandResult ExecuteReset()
        {
            var result = new DeviceCommandResult(CommandKey);
            Task.Run(async () =>
            {
                var resetData = CanData.CreateSdoRequest(true, CanSettingsIndex, (byte)CanSettings.RestoreDefaults, ReceiverNodeId, EndianAwareBitConverter.GetBytes(8743, Endianness.Little));
                Logger.Info("Executing factory reset.");
                // Sent as NoReply, so no SDO acknowledgment is awaited. Success is decided only by
                // the heartbeat waits that follow.
                Send(false, CanCommandType.NoReply, resetData);

                // Wait for heartbeat bootup command to resume.
                var bootedUp = await _module.VcgCommands.Heartbeat.AwaitNext(NodeState.BootUp, TimeSpan.FromMilliseconds(5000));
                if (!bootedUp)
                {
                    var e = new TimeoutException("Timeout waiting for module to restart after factory reset.");
                    result.Complete(e, false);
                    return;
                }

                // This 2 s window starts only after BootUp was seen, so the whole wait can take up
                // to 7 s.
                var enteredPreOperational = await _module.VcgCommands.Heartbeat.AwaitNext(NodeState.PreOperational, TimeSpan.FromMilliseconds(2000));
                if (!enteredPreOperational)
                {
                    var e = new TimeoutException("Timeout waiting for module to restart after factory reset.");
                    result.Complete(e, false);
                    return;
                }

                result.Complete();
            });
            return result;
        }

        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            // Only a reply for the RestoreDefaults subindex is consumed. Others pass on to other
            // handlers.
            if (args.Data.SubIndex !=  (byte)CanSettings.RestoreDefaults) return;

            args.Handled = true;
            CompleteCommand();
        }
    }
}
