using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.Properties;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    /// Receive-only handler for a gateway node's error PDOs. A report may span several packets of
    /// up to three 16-bit error IDs each. The IDs are gathered into PendingErrorIdList, and on the
    /// last packet of a report that list is compared with ErrorIdList. ErrorSet or ErrorCleared is
    /// raised for each difference, and most new errors are also routed to the device.
    /// </summary>
    public class GatewayErrorPdoCommand : VCGCommand
    {
        public event EventHandler<ErrorPdoEventArgs> ErrorCleared;

        public event EventHandler<ErrorPdoEventArgs> ErrorSet;

        /// <summary>
        /// Handler, Not hardware Controllable, Read Only
        /// </summary>
        public GatewayErrorPdoCommand(IVCGCommunication module, byte address = VCG.GatewayNodeId) :
            base(VCG.GetKernelCommandKey(address, VCG.ErrorPdoBase), module)
        {
            ReceiverNodeId = address;
            ErrorIdList = new List<H2Errors>();
            PendingErrorIdList = new List<H2Errors>();
        }

        internal List<H2Errors> ErrorIdList { get; private set; }

        protected internal List<H2Errors> PendingErrorIdList { get; }

        protected internal override CanData SendData
        {
            // This command only listens, so it has no outgoing data.
            get { throw new InvalidOperationException(); }
        }

        protected override CanCommandType Type
        {
            get { return CanCommandType.Pdo; }
        }

        public override bool IsHandler
        {
            get { return true; }
        }

        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            // Replies already handled, non-CANopen packets and non-error packets are left for
            // other commands.
            if (args.Handled) return;
            if (!args.Data.IsCanOpen) return;
            if (args.Data.PacketType != PacketType.Error) return;
            var data = args.Data;
            var packetNumber = data.Data[0];
            var packetCount = data.Data[1];
            if (packetCount > 0)
            {
                Logger.DebugFormatted("ErrorPDO " + $"{ReceiverNodeId:X}" + ":" + $"{packetNumber}" + ":" +
                                      $"{packetCount}");
            }

            // Error IDs are read as little-endian 16-bit values at byte offsets 2, 4 and 6; zero
            // slots are unused and dropped.
            var errorsFound = Enumerable.Range(1, 3).Select(x =>
                    (H2Errors) EndianAwareBitConverter.ToUInt16(data.Data, 2*x, Endianness.LittleEndian))
                .Where(errorId => (int) errorId != 0).ToArray();
            foreach (var e in errorsFound)
            {
                Logger.DebugFormatted("Found Error:" + e);
            }

            // Start a new pending list with the first packet
            if (packetNumber == 0)
            {
                PendingErrorIdList.Clear();
            }

            foreach (var errorId in errorsFound)
            {
                if (!PendingErrorIdList.Contains(errorId))
                {
                    PendingErrorIdList.Add(errorId);
                }
            }

            // packetCount counts error IDs, three per packet. For example, with 7 errors the last
            // packet number is ceil(7/3) − 1 = 2. A single packet with count 0 and number 0 is an
            // empty report, so every current error is cleared.
            if (((packetCount == 0) && (packetNumber == 0)) || (packetNumber == (uint) Math.Ceiling(packetCount/3.0) - 1))
            {
                // new errors
                foreach (var e in PendingErrorIdList.Except(ErrorIdList))
                {
                    Logger.Debug("Detected error: " + e);
                    ErrorSet?.Invoke(this, new ErrorPdoEventArgs(e));
                    // Excess vibration and low supply voltage only raise ErrorSet. Other errors go
                    // to VCGDevice.HandleError, or, on any other device type, become a warning
                    // named by the error's display name.
                    if (e != H2Errors.ExcessVibration && e != H2Errors.LowSupplyVoltage)
                    {
                        var displayName = e.ToDisplayName();
                        var module = Device as VCGDevice;
                        module?.HandleError(e);
                        if (module == null)
                        {
                            Device.NotifyWarningOccurred(new WarningEventArgs(displayName));
                        }
                    }
                }
                // Detect cleared errors
                foreach (var e in ErrorIdList.Except(PendingErrorIdList))
                {
                    Logger.Debug("Cleared error: " + e);
                    ErrorCleared?.Invoke(this, new ErrorPdoEventArgs(e));
                }

                // A copy is stored, so clearing the pending list for the next report does not
                // alter the current set.
                ErrorIdList = PendingErrorIdList.ToList();
            }

            // Every error packet is marked handled, including intermediate ones that only add to
            // the pending list.
            args.Handled = true;
        }

        public override void Reset()
        {
            base.Reset();
            PendingErrorIdList.Clear();
            ErrorIdList.Clear();
        }
    }

    public class ErrorPdoEventArgs : EventArgs
    {
        public ErrorPdoEventArgs(H2Errors error)
        {
            Error = error;
        }

        public H2Errors Error { get; }
    }
}
