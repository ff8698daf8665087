/*
 * Resets a VCG hardware module and waits for it to come back. Sending writes a fixed value to the
 * reset sub-index of the module-info SDO object. ProcessReply tracks the node state reported in
 * NMT error packets from that module. It completes the command once a non-operational state is
 * followed by an operational one. ResetNodeLegacy sends a hard-reset kernel command instead.
 */
using ELBELIA.Devices.Commands;
using static ELBELIA.Devices.VCG.VCG;
using System;
using System.Text;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    ///     Used to reset the H2 firmware.
    /// </summary>
    /// <seealso cref="ELBELIA.Devices.VCG.Commands.VCGCommand" />
    public class ResetNodeCommand : VCGCommand
    {
        private readonly VCGHardwareModule _module;

        public ResetNodeCommand(VCGHardwareModule module)
            : base((int) H2VCGCommandKeys.ResetNode, module)
        {
            Timeout = 4250;
            ReceiverNodeId = 0;
            _module = module;
        }

        /// <inheritdoc />
        public override bool IsHandler => false;

        #region REST

        public DeviceCommandResult ResetNodeLegacy()
        {
            return Send(handler: false, type: CanCommandType.Request, sendData: new CanData(HM800.CanKernelCommandIds.ResetHard, _module.Address, new byte[0]));
        }

        /// <summary>
        /// Gets or sets the node state.  Value is null when the state is not known.
        /// </summary>
        public NodeState? State { get; private set; }

        /// <inheritdoc />
        protected internal override CanData SendData => CanData.CreateSdoRequest(true, Sdo.ModuleInfoIndex, (byte)Sdo.ModuleInfo.Reset, 0x132E.GetBytes(Endianness.Little), _module.Address);

        protected override CanCommandType Type => CanCommandType.Acknowledge;

        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            var data = args.Data;
            // Only NMT error packets from this module with at least one data byte are considered,
            // and byte 0 holds the node state.
            if (data.PacketType == PacketType.NMTError && data.Sender == _module.Address && data.Data != null && data.Data.Length > 0)
            {
                var state = (NodeState) data.Data[0];
                // Completion needs a remembered non-operational state first, so an operational
                // report that arrives before the reset only records the state. On completion the
                // state is cleared to null, so the next reset starts fresh.
                if (State.HasValue && !State.Value.IsOperational() && state.IsOperational())
                {
                    var timeReceived = DateTime.Now;
                    // Latency is the time from the frame's timestamp to now, and it is used only
                    // in the log message.
                    var latency = timeReceived - args.Data.Timestamp;
                    Logger.Debug($"Completing reset node command after receiving operation state: Latency: {latency?.TotalMilliseconds:N1} ms");
                    CompleteCommand(false);
                    State = null;
                }
                else
                {
                    State = state;
                }
            }
        }
        #endregion
    }
}
