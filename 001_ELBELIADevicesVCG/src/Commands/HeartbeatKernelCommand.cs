/*
 * Tracks the NMT heartbeat of one hardware module. The command is keyed by the module address and
 * handles only NodeMonitoring frames sent from that address; it never sends, since asking for
 * SendData throws. Each accepted frame stamps LastHeartBeat and maps its first data byte to
 * NodeState, and an empty payload or an unmatched value gives Unknown. BootWasMonitored becomes
 * true after a BootUp or PreOperational frame and stays set until Reset.
 */
using static ELBELIA.Devices.VCG.VCG;
using System;

namespace ELBELIA.Devices.VCG.Commands
{
    public class HeartbeatKernelCommand : VCGCommand
    {
        public HeartbeatKernelCommand(VCGHardwareModule module) : base(VCG.GetKernelCommandKey(module.Address, 0), module)
        {
            Module = module;
            // Replies are expected from the module's own address.
            ReceiverNodeId = Address;
            NodeState = NodeState.Unknown;
        }

        public VCGHardwareModule Module { get; }

        public byte Address => Module.Address;

        /// <summary>
        /// This command only listens, so any request for outgoing data is an error.
        /// </summary>
        protected internal override CanData SendData => throw new InvalidOperationException();

        protected override CanCommandType Type => CanCommandType.Command;
        public override bool IsHandler => true;

        public NodeState NodeState { get; private set; }

        public DateTime LastHeartBeat { get; private set; }

        public bool BootWasMonitored { get; protected set; }

        /// <summary>
        /// Frames of another packet type or from another sender are skipped and left unhandled for
        /// other commands.
        /// </summary>
        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            if (args.Data.PacketType != PacketType.NodeMonitoring || args.Data.Sender != Address)
            {
                return;
            }

            LastHeartBeat = DateTime.Now;
            var previousState = NodeState;
            var rawData = args.Data;
            var data = args.Data.Data;
            if (data != null && data.Length > 0)
            {
                // Set new node state
                var nodeState = (NodeState)data[0];
                if (nodeState != previousState)
                {
                    Logger.Info($"Node {rawData.Sender:X2} state changed to {nodeState}");
                }
                switch (nodeState)
                {
                    case NodeState.BootUp:
                        if (NodeState != NodeState.BootUp)
                        {
                            Logger.Info($"{Name}({Address:X2}) heartbeat indicates boot up state");
                        }
                        NodeState = NodeState.BootUp;
                        // Seeing BootUp or PreOperational records that the module's start-up was
                        // observed; a later Operational does not clear it.
                        BootWasMonitored = true;
                        break;
                    case NodeState.Stopped:
                        NodeState = NodeState.Stopped;
                        break;
                    case NodeState.Operational:
                        if (NodeState != NodeState.Operational)
                        {
                            Logger.InfoFormatted("{0} heartbeat indicates operational state. Previously: {1}", Name, NodeState);
                        }
                        NodeState = NodeState.Operational;
                        break;
                    case NodeState.PreOperational:
                        NodeState = NodeState.PreOperational;
                        BootWasMonitored = true;
                        break;
                    default:
                        Logger.WarnFormatted("Unknown module node state received: {0}", data[0]);
                        NodeState = NodeState.Unknown;
                        break;
                }
            }
            else
            {
                Logger.Warn("Module node state was not specified in the heart beat response");
                NodeState = NodeState.Unknown;
            }

            // A frame from this module is marked handled even when its state byte is missing.
            args.Handled = true;
        }

        public override void Reset()
        {
            base.Reset();
            // Clears the boot flag along with the base reset, so the next start-up has to be
            // observed again.
            BootWasMonitored = false;
        }
    }
}
