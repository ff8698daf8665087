using JS.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    /// Communication command to monitor module error messages for any VCG module (H2, EF, TG3, TC1-11) sent
    /// via pdo.
    /// </summary>
    public class ModuleErrorPdoCommand : VCGCommand
    {
        /// <inheritdoc />
        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleErrorPdoCommand"/> class.
        /// </summary>
        /// <param name="module">The module.</param>
        /// <param name="address">Defaulted to the actual gagelink Node ID for an H2Twin pressure module</param>
        public ModuleErrorPdoCommand( IVCGCommunication module, byte address = 50 )
            : base(VCG.GetKernelCommandKey(address, VCG.ErrorPdoBase), module)
        {
            // The node defaults to 50. The command key is derived from this address with 0x80
            // through GetKernelCommandKey.
            ReceiverNodeId = address;
            ErrorIdList = new List<VcgModuleErrors>();
            PendingErrorIdList = new List<VcgModuleErrors>();
        }

        #region Events

        /// <summary>
        /// An event that is raised every time the module generates a new Error Cleared message.
        /// </summary>
        public event EventHandler<ModuleErrorPdoEventArgs> ErrorCleared;
        /// <summary>
        /// An event that is raised every time the module generates a new Error Set message.
        /// </summary>
        public event EventHandler<ModuleErrorPdoEventArgs> ErrorSet;

        #endregion

        /// <summary>
        /// Gets the error identifier list.
        /// </summary>
        /// <value>
        /// The error identifier list.
        /// </value>
        internal List<VcgModuleErrors> ErrorIdList { get; private set; }
        /// <summary>
        /// Pending collects errors across a multi-frame report; it becomes the known list only
        /// after the last frame arrives.
        /// </summary>
        protected internal List<VcgModuleErrors> PendingErrorIdList { get; }

        /// <inheritdoc />
        protected internal override CanData SendData
        {
            // This command only listens for PDOs, so reading the send data always throws.
            get { throw new InvalidOperationException(); }
        }

        /// This is a passive command that's never sent (it only processes).
        protected override CanCommandType Type => CanCommandType.SendOnce;

        public override bool IsHandler => true;

        /// <inheritdoc />
        protected internal override void ProcessReply( CanDataReceivedEventArgs args )
        {
            if (args.Handled) return;

            // Sanity check, is this a CAN Open command?
            if (!args.Data.IsCanOpen) return;
            // Is this the right PDO?
            if (args.Data.PacketType != PacketType.TPDO1)
                return;

            var data = args.Data;
            // Byte 0 is the index of this frame and byte 1 is the total error count on the module.
            var currentCount = data.Data[0];
            var maxErrors = data.Data[1];
            if (maxErrors > 0)
                Logger.DebugFormatted($"ErrorPDO {ReceiverNodeId:X}:{currentCount}:{maxErrors}");

            // Find all error messages in the list
            var receivedErrors =
                Enumerable.Range(1, 3)
                    .Select(x => (VcgModuleErrors)EndianAwareBitConverter.ToUInt16(data.Data, 2 * x, Endianness.LittleEndian))
                    .Where(errorId => errorId != VcgModuleErrors.Error_Free).ToArray();

            //Log the found errors
            foreach(var error in receivedErrors)
                Logger.DebugFormatted($"Found Error:{error}");

            // Update our known error list (if we know the complete event list)
            if (currentCount == 0)
                PendingErrorIdList.Clear();

            // Set any errors currently on the module that are not in our list
            foreach (var errorId in receivedErrors)
            {
                // RXOverrun is never tracked, so it raises neither a set nor a cleared event.
                if (errorId == VcgModuleErrors.RXOverrun)
                    continue;
                if (!PendingErrorIdList.Contains(errorId))
                    PendingErrorIdList.Add(errorId);
            }

            // Check if we expect additional messages
            if ((maxErrors == 0 && currentCount == 0) || currentCount == (byte)Math.Ceiling(maxErrors / 3d) - 1)
            {
                // Detect new errors and raise error set events
                foreach (var error in PendingErrorIdList.Except(ErrorIdList))
                {
                    Logger.Debug($"Detected error: {error}");
                    ErrorSet?.Invoke(this, new ModuleErrorPdoEventArgs(error));
                }

                // Detect cleared errors and raise error clear events
                foreach (var error in ErrorIdList.Except(PendingErrorIdList))
                {
                    Logger.Debug($"Cleared error: {error}");
                    ErrorCleared?.Invoke(this, new ModuleErrorPdoEventArgs(error));
                }

                // Copy our known error list
                ErrorIdList = PendingErrorIdList.ToList();
            }
            // Every TPDO1 frame that reaches this point is marked handled, whether or not it was
            // the last frame of a report.
            args.Handled = true;
        }

        /// <inheritdoc />
        /// <summary>
        /// Resets the command and clears the known and pending error lists.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            // Both lists are cleared, so errors still present on the module are raised again as
            // new when the next report completes.
            PendingErrorIdList.Clear();
            ErrorIdList.Clear();
        }
    }

    /// <summary>
    /// Arguments class for Module Error PDO
    /// </summary>
    /// <seealso cref="System.EventArgs" />
    public class ModuleErrorPdoEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModuleErrorPdoEventArgs" /> class.
        /// </summary>
        /// <param name="error">The error.</param>
        public ModuleErrorPdoEventArgs(VcgModuleErrors error)
        {
            Error = error;
        }

        /// <summary>
        /// The error
        /// </summary>
        public VcgModuleErrors Error { get; }
    }

}
