/*
 * Tracks the module's heartbeat state from incoming NMT frames and lets callers wait on it.
 * ProcessReply accepts NMT frames from this module's node that carry at least one data byte. It
 * stores the first byte as State and signals _heartbeatEvent. The two AwaitNext overloads wait on
 * that event: one for the next heartbeat, the other until State matches a target within an overall
 * timeout. The reset commands use the second overload to follow a reboot.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.VCG;

namespace ELBELIA.Samples.Commands
{
    public class HeartbeatCommand : ServiceVCGCommand
    {
        private readonly AutoResetEventAsync _heartbeatEvent;

        public HeartbeatCommand(ModuleInterface module)
            : base(1, module)
        {
            ReceiverNodeId = module.Address;
            _heartbeatEvent = new AutoResetEventAsync(false);
        }

        public NodeState State { get; private set; }

        protected internal override CanData SendData { get; }

        protected override CanCommandType Type => CanCommandType.Normal;

        public override bool IsHandler => true;

        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            // There is no IsPending check, so every heartbeat from this node updates State whether
            // or not a command is pending. The frame is never marked handled.
            if (args.Data.Sender != ReceiverNodeId)
            {
                return;
            }

            if (args.Data.PacketType != PacketType.Nmt)
            {
                return;
            }

            if (args.Data.Data.Length < 1)
            {
                return;
            }

            State = (NodeState) args.Data.Data[0];
            _heartbeatEvent.Set();

            Logger.Debug($"Heartbeat: {State}.");
        }

        public async Task<bool> AwaitNext(TimeSpan timeout)
        {
            return await _heartbeatEvent.WaitAsync(timeout);
        }

        public async Task<bool> AwaitNext(NodeState state, TimeSpan timeout)
        {
            Stopwatch sw = Stopwatch.StartNew();

            // Reset drops any earlier signal, and the do-while waits before its first check. A
            // State that already matches the target therefore still needs one new heartbeat.
            _heartbeatEvent.Reset();
            do
            {
                Logger.Debug($"State: {State}, Target: {state}, Elapsed: {sw.Elapsed}.");

                TimeSpan elapsed = sw.Elapsed;
                // Example: with a 5000 ms timeout and a PreOperational heartbeat at 1200 ms while
                // waiting for BootUp, the next wait gets 3800 ms. Once elapsed reaches 5000 ms,
                // the method returns false.
                if (elapsed >= timeout)
                {
                    return false;
                }
                var remaining = timeout - elapsed; 

                // The wait's own result is ignored; the loop decides on State and on the elapsed
                // check.
                await _heartbeatEvent.WaitAsync(remaining);

            } while (State != state);

            return true;
        }
    }
}
