/*
 * Exchanges CAN frames with the CCI node on behalf of a CciModule, and registers itself with the
 * device's command registry when constructed. Outgoing frames pack three of the module's control
 * flags into an RPDO1 payload. Incoming CANopen frames from the CCI node enable the module and are
 * decoded into its status properties. A TPDO7 reply reports back the same three control flags,
 * using the same bit layout that SendData writes.
 */
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    /// Handles VCG-CCI interface
    /// </summary>
    public class CciCommands : VCGCommand
    {
        /// <summary>
        /// Instantiates a new instance of the <see cref="CciCommands"/> class.
        /// </summary>
        /// <param name="parent">Parent <see cref="CciModule"/></param>
        public CciCommands(CciModule parent, IVCGDevice vcgDevice)
            : base(8, vcgDevice)
        {
            // The module is stored before registration, so SendData and ProcessReply can read it
            // as soon as the registry holds this command.
            CciModule = parent;
            vcgDevice.CommandRegistry.RegisterCommand(this);
            ReceiverNodeId = VCG.CCINodeId;
        }

        public CciModule CciModule { get; }

        #region Transmit Data

        /// <summary>
        /// Builds an 8-byte payload that is all zero except byte 7. Bit 0 carries RemoteCycleStart,
        /// bit 1 LockWeighBucket and bit 2 LockCycleStart. For example, cycle start with
        /// weigh-bucket lock gives byte 7 = 0x03.
        /// </summary>
        protected internal override CanData SendData
        {
            get
            {
                var data = new byte[8];
                data[7] = data[7].SetBit(0, CciModule.RemoteCycleStart);
                data[7] = data[7].SetBit(1, CciModule.LockWeighBucket);
                data[7] = data[7].SetBit(2, CciModule.LockCycleStart);

                return CanData.CreateRpdo1Data(data, ReceiverNodeId);
            }
        }

        #endregion

        #region Reply

        protected override CanCommandType Type
        {
            get { return CanCommandType.Reply; }
        }

        public override bool IsHandler
        {
            get { return true; }
        }

        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            // Only CANopen frames sent by the CCI node are considered; anything else is left
            // unhandled for other commands.
            if (!args.Data.IsCanOpen || args.Data.Sender != VCG.CCINodeId)
            {
                return;
            }

            // The module is enabled by the first CCI frame seen, before its contents are checked,
            // so even a malformed packet turns it on.
            if (!CciModule.IsEnabled)
            {
                Logger.Debug("Detected CCI commands");
                CciModule.SetEnabled(true);
            }

            var data = args.Data;

            // Byte 0 must be zero; a missing, empty or nonzero-prefixed payload is logged and left
            // unhandled.
            if (data.Data == null || data.Data.Length < 1 || data.Data[0] != 0)
            {
                Logger.ErrorFormatted("Invalid data received for CCI packet");
                return;
            }

            // Short frames are marked handled after raising a device warning, so no other handler
            // processes them.
            if (data.Data.Length < 8)
            {
                Logger.ErrorFormatted("Missing CAN data sent to the CCI command handler");
                Device.NotifyWarningOccurred(new WarningEventArgs("CCI CAN packet is missing data or not properly formed."));
                args.Handled = true;
                return;
            }

            var commandStatus = data.Data[7];

            switch ((PacketType)data.PacketType)
            {
                case PacketType.TPDO3:
                    // Bytes 5 and 6 are volumes in tenths, so a raw 25 becomes 2.5. Byte 4 bit 1
                    // and bit 2 give calibration and right-side state, and byte 7 holds eight
                    // status bits.
                    CciModule.IsChamberCalibrationInProgress = data.Data[4].IsBitSet(1);
                    CciModule.TripVolume = data.Data[5] / 10.0;
                    CciModule.ChamberVolume = data.Data[6] / 10.0;
                    CciModule.IsIdle = commandStatus.IsBitSet(0);
                    CciModule.IsCycling = commandStatus.IsBitSet(1);
                    CciModule.IsBottomGateClosed = commandStatus.IsBitSet(2);
                    CciModule.IsFlushing = commandStatus.IsBitSet(3);
                    CciModule.IsTopGateClosed = commandStatus.IsBitSet(4);
                    CciModule.IsIsolationGateClosed = commandStatus.IsBitSet(5);
                    CciModule.IsFlushCycleRequest = commandStatus.IsBitSet(6);
                    CciModule.IsReadyToFill = commandStatus.IsBitSet(7);
                    CciModule.LastCciTpdo = System.DateTime.Now;
                    CciModule.IsRightActive = data.Data[4].IsBitSet(2);
                    break;
                case PacketType.TPDO7:
                    // These bits mirror the flags that SendData writes into byte 7, and they
                    // overwrite the module's values with what the CCI reports.
                    CciModule.RemoteCycleStart = commandStatus.IsBitSet(0);
                    CciModule.LockWeighBucket = commandStatus.IsBitSet(1);
                    CciModule.LockCycleStart = commandStatus.IsBitSet(2);
                    CciModule.LastCciRpdo = System.DateTime.Now;
                    break;
                default:
                    // Other packet types return before args.Handled is set.
                    Logger.ErrorFormatted("Invalid data received for CCI packet");
                    return;
            }

            args.Handled = true;
        }

        #endregion
    }
}
