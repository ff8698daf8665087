/*
 * Reads and changes a module's grain gage system type in SDO object 0x5137, subindex
 * GrainGageSystemType, at the module's address + 2. A read completes through ProcessSdoReply,
 * which decodes a little-endian 32-bit enum value. A change is sent without awaiting a reply and
 * is confirmed by heartbeats: BootUp within 5 s, then PreOperational within 2 s.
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
    public class GrainGageTypeCommand : StandaloneSDOCommand<SystemSettings>, IGrainGageTypeCommand
    {
        private readonly ModuleInterface _module;

        public GrainGageTypeCommand(ModuleInterface module) : base(0x5137, 7, module)
        {
            _module = module;
            ReceiverNodeId = (byte)(module.Address + 2); // Legacy module CAN ID offset
        }
        /// <summary>
        /// Reads sent by this command use the Normal command type.
        /// </summary>
        protected override CanCommandType Type => CanCommandType.Normal;

        public GrainGageType GrainGageType { get; set; }
        public IDeviceCommandResult RetrieveType()
        {
            return Read(SystemSettings.GrainGageSystemType);
        }

        public IDeviceCommandResult StoreType(GrainGageType type)
        {
            // Set before the module confirms the change, so the property keeps the requested type
            // even if the restart wait times out.
            GrainGageType = type;
            var result = new DeviceCommandResult(CommandKey);

            Task.Run(async () =>
            {
                // Built by hand instead of through Write, so that it can be sent as NoReply. The
                // enum is sent as its integer value in little-endian order.
                var writeCommand = CanData.CreateSdoRequest(true, (short)0x5137, (byte)SystemSettings.GrainGageSystemType, ReceiverNodeId, EndianAwareBitConverter.GetBytes((int)type, Endianness.Little));
                Logger.Info($"Changing GrainGageType to {type}.");
                Send(false, CanCommandType.NoReply, writeCommand);
                // Wait for heartbeat bootup command to resume.
                var bootedUp = await _module.VcgCommands.Heartbeat.AwaitNext(NodeState.BootUp, TimeSpan.FromMilliseconds(5000));
                if (!bootedUp)
                {
                    var e = new TimeoutException("Timeout waiting for module to restart after GrainGageType change.");
                    result.Complete(e, false);
                    return;
                }

                var enteredPreOperational = await _module.VcgCommands.Heartbeat.AwaitNext(NodeState.PreOperational, TimeSpan.FromMilliseconds(2000));
                if (!enteredPreOperational)
                {
                    var e = new TimeoutException("Timeout waiting for module to restart after GrainGageType change.");
                    result.Complete(e, false);
                    return;
                }

                result.Complete();
            }).ContinueWith(t => result.Complete(t.Exception.GetBaseException(), false), TaskContinuationOptions.OnlyOnFaulted);
            return result;
        }

        protected override void ProcessSdoReply(CanDataReceivedEventArgs args)
        {
            // Replies for other subindexes are left for other handlers.
            if (args.Data.SubIndex != (byte)SystemSettings.GrainGageSystemType) return;
            GrainGageType = (GrainGageType) EndianAwareBitConverter.ToInt32(args.Data.Data, 0, Endianness.Little);
            args.Handled = true;
            CompleteCommand();
        }
    }
}
