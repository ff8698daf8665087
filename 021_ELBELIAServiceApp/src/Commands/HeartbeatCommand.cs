/*
 * Tracks the NMT heartbeat state of one module node. Every NMT frame from that node with at least
 * one data byte updates State and signals an async auto-reset event. Other commands await the
 * event, either for the next heartbeat or until a given state is reached within a timeout.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.VCG;
using NodeState = ELBELIA.Devices.VCG.VCG.NodeState;

namespace ELBELIA.ServiceApp.Commands
{
    public class HeartbeatCommand : ServiceVCGCommand
    {
        private readonly AutoResetEventAsync _heartbeatEvent;


        /// <summary>
        /// The value 1 and the module are passed to the base command.
        /// </summary>
        public HeartbeatCommand(ModuleInterface module) : base(1, module)
        {
            ReceiverNodeId = module.Address;
            _heartbeatEvent = new AutoResetEventAsync(false);
        }

        public NodeState State { get; private set; }

        protected internal override CanData SendData { get; }

        protected override CanCommandType Type => CanCommandType.Normal;

        /// <inheritdoc />
        public override bool IsHandler => true;

        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            if (args.Data.Sender != ReceiverNodeId) return;
            if (args.Data.PacketType != PacketType.Nmt) return;
            if (args.Data.Data.Length < 1) return;
            // The first data byte is taken as the node state.
            State = (NodeState)args.Data.Data[0];
            _heartbeatEvent.Set();
            Logger.Debug($"Heartbeat: {State}.");
        }

        /// <summary>
        /// Passes on the event wait's own result, with no check of which state arrived.
        /// </summary>
        public async Task<bool> AwaitNext(TimeSpan timeout)
        {
            var result = await _heartbeatEvent.WaitAsync(timeout);
            return result;
        }

        public async Task<bool> AwaitNext(NodeState state, TimeSpan timeout)
        {
            var stopwatch = Stopwatch.StartNew();
            // Clears any earlier signal, so only heartbeats after this call can end a wait.
            _heartbeatEvent.Reset();
            // As a do-while, it waits for at least one new heartbeat even if State already equals
            // the target.
            do
            {
                Logger.Debug($"State: {State}, Target: {state}, Elapsed: {stopwatch.Elapsed}.");
                var elapsed = stopwatch.Elapsed;
                if (elapsed >= timeout) return false;
                // Each wait uses only the time that is left. For example, with a 5000 ms timeout
                // and 1200 ms elapsed, it waits up to 3800 ms. A timed-out wait loops back, and
                // then returns false.
                var remaining = timeout - elapsed;
                await _heartbeatEvent.WaitAsync(remaining);
            } while (State != state);

            return true;
        }
    }
}
