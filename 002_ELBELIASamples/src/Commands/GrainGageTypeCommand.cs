/*
 * Reads and changes the module's grain gage type over SDO. RetrieveType issues an SDO read.
 * ProcessSdoReply decodes a reply on subindex 0 as a little-endian 32-bit integer and casts it to
 * GrainGageType. StoreType writes the new type without expecting a reply, since the module
 * restarts, and then waits for BootUp and PreOperational heartbeats. If either wait runs out, the
 * result fails with a TimeoutException.
 */
using System;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.VCG;
using ELBELIA.Devices.VCG.VCG.Sdo;
using JS.Common;

namespace ELBELIA.Samples.Commands
{
    public class GrainGageTypeCommand : StandaloneSDOCommand<SystemSettings>, IGrainGageTypeCommand
    {
        private readonly ModuleInterface _module;

        public GrainGageTypeCommand(ModuleInterface module)
            : base(0x5137, 6, module)
        {
            _module = module;

            // SDO is always node ID + 2 on ELBELIA systems.
            ReceiverNodeId = (byte)(module.Address + 2);
        }

        /// <summary>
        /// StoreType sets this before the write is sent, and any subindex 0 reply also sets it, so
        /// it can differ from the module's value if a store fails.
        /// </summary>
        public GrainGageType GrainGageType { get; set; }

        protected override CanCommandType Type => CanCommandType.Normal;

        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            // Replies on other subindexes are ignored and do not complete the command.
            if (args.Data.SubIndex == 0)
            {
                GrainGageType = (GrainGageType)EndianAwareBitConverter.ToInt32(args.Data.Data, 0, Endianness.Little);
                args.Handled = true;
                CompleteCommand();
            }
        }

        public IDeviceCommandResult RetrieveType()
        {
            return Read(SystemSettings.GrainGageSystemType);
        }

        public IDeviceCommandResult StoreType(GrainGageType type)
        {
            GrainGageType = type;
            var result = new DeviceCommandResult(CommandKey);


            // do not call module reset as we cannot request a status/reply from module ==> checking for status is meaningless
            // store will restart
            Task.Run(async () =>
            {
                // The enum is sent as a 4-byte little-endian int on subindex 0, the same layout
                // that ProcessSdoReply decodes.
                CanData data = CanData.CreateSdoRequest(true, 0x5137, 0, ReceiverNodeId, EndianAwareBitConverter.GetBytes((int) type, Endianness.Little));

                Logger.Info($"Changing GrainGageType to {type}.");

                Send(false, CanCommandType.NoReply, data);

                if (!await _module.VcgCommands.Heartbeat.AwaitNext(NodeState.BootUp, TimeSpan.FromMilliseconds(5000)))
                {
                    var ex = new TimeoutException("Timeout waiting for module to restart after GrainGageType change.");
                    result.Complete(ex);
                    return;
                }

                // This wait is counted from the BootUp heartbeat, not from the send.
                if (!await _module.VcgCommands.Heartbeat.AwaitNext(NodeState.PreOperational, TimeSpan.FromMilliseconds(2000)))
                {
                    var ex = new TimeoutException("Timeout waiting for module to restart after GrainGageType change.");
                    result.Complete(ex);
                    return;
                }

                // If the task faults instead of reaching this line, the OnlyOnFaulted continuation
                // completes the result with the fault's GetBaseException().
                result.Complete();
            }).ContinueWith(t => result.Complete(t.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);

            return result;
        }
    }
}
