/*
 * Tracks which error codes a CAN node reports through error-status PDO frames, and raises events
 * as codes appear or disappear. ProcessReply gathers up to three codes per frame into
 * PendingErrorIdList across a multi-frame report. On the report's last frame it compares that list
 * with ErrorIdList, the last complete set, then swaps it in. Reset empties both lists.
 */
using System;
using JS.Common;
using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.Devices.VCG.Commands
{
    public class ErrorPdoCommand : VCGCommand
    {
        /// <summary>
        /// Holds the active set from the last complete report. It is replaced with a copy, so
        /// clearing the pending list later leaves it intact.
        /// </summary>
        internal List<H2Errors> ErrorIdList { get; private set; }
        protected List<H2Errors> PendingErrorIdList { get; }

        public ErrorPdoCommand(IVCGCommunication module, Byte address = VCG.GatewayNodeId) : base(VCG.GetKernelCommandKey(address, VCG.ErrorPdoBase), module)
        {
            this.ReceiverNodeId = address;
            ErrorIdList = new List<H2Errors>();
            PendingErrorIdList = new List<H2Errors>();
        }

        public event EventHandler<ErrorPdoEventArgs> ErrorCleared;
        public event EventHandler<ErrorPdoEventArgs> ErrorSet;

        protected internal override CanData SendData => throw new InvalidOperationException();

        protected override CanCommandType Type => CanCommandType.OTHER;

        public override bool IsHandler => true;

        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            if (args.Handled)
            {
                return;
            }
            if (!args.Data.IsCanOpen)
            {
                return;
            }
            if (args.Data.PacketType != PacketType.ErrorStatusPdo)
            {
                return;
            }

            var canData = args.Data;
            // Byte 0 is this frame's index within the report. Byte 1 counts the codes in the whole
            // report, at three codes per frame.
            var frameCounter = canData.Data[0];
            var frames = canData.Data[1];

            if (frames > 0)
            {
                Logger.DebugFormatted($"ErrorPDO {ReceiverNodeId:X}:{frameCounter}:{frames}");
            }
            // Codes sit as 16-bit words at byte offsets 2, 4 and 6. None marks an empty slot and
            // is dropped.
            var errorsIds = Enumerable.Range(1, 3).Select(x => (H2Errors)canData.Data.ToUInt16(2 * x)).Where(errorId => errorId != H2Errors.None).ToArray();
            foreach (var errorId in errorsIds)
            {
                Logger.InfoFormatted($"Found Error:{errorId}");
            }
            // Frame 0 starts a new report, so codes left from an earlier or unfinished report are
            // discarded.
            if (frameCounter == 0)
            {
                PendingErrorIdList.Clear();
            }
            foreach (var errorId in errorsIds)
            {
                if (!PendingErrorIdList.Contains(errorId))
                {
                    PendingErrorIdList.Add(errorId);
                }
            }
            // Detects the report's last frame. With 7 codes, Math.Ceiling(7/3d)-1 = 2, so frame 2
            // closes it. With 0 codes the formula gives -1, which is why a single empty frame 0 is
            // tested separately; that frame clears every error.
            if ((frames == 0 && frameCounter == 0) || (frameCounter == (Math.Ceiling(frames / 3d) - 1)))
            {
                var newErrorIdList = PendingErrorIdList.Except(ErrorIdList);
                foreach (var errorId in newErrorIdList)
                {
                    Logger.Debug("Detected error: " + errorId);
                    ErrorSet?.Invoke(this, new ErrorPdoEventArgs(errorId));
                    // These two codes still raise ErrorSet, but they give no device warning.
                    if (errorId != H2Errors.ExcessVibration && errorId != H2Errors.LowSupplyVoltage)
                    {
                        var description = errorId.ToDisplayName();
                        this.Device.NotifyWarningOccurred(new WarningEventArgs(description));
                    }
                }
                var clearedErrorIdList = ErrorIdList.Except(PendingErrorIdList);

                foreach (var errorId in clearedErrorIdList)
                {
                    Logger.Debug("Cleared error: " + errorId);
                    ErrorCleared?.Invoke(this, new ErrorPdoEventArgs(errorId));
                }
                ErrorIdList = PendingErrorIdList.ToList();
            }
            args.Handled = true;
        }

        /// <summary>
        /// Because both lists are emptied, the next complete report raises ErrorSet again for every
        /// code it holds. No ErrorCleared is raised for codes that were dropped.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            PendingErrorIdList.Clear();
            ErrorIdList.Clear();
        }
    }
}
