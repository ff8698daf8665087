/*
 * Carries an unsolicited CAN reply to UnsolicitedReplyReceived handlers; Data is canData's own
 * array, not the copy the dispatcher passes to executors.
 */
using System;

namespace ELBELIA.Devices.HM800.Modules
{
    public class UnsolicitedReplyEventArgs : EventArgs
    {
        public UnsolicitedReplyEventArgs(byte commandId, byte moduleAddress, CanData canData)
        {
            this.CommandId = commandId;
            this.ModuleAddress = moduleAddress;
            this.Data = canData.Data;
            this.CanData = canData;
        }

        public CanData CanData { get; private set; }

        public byte CommandId { get; private set; }

        public byte[] Data { get; private set; }

        /// <summary>
        /// Set this true to stop the dispatcher from passing the reply on to the module's executor.
        /// </summary>
        public bool Handled { get; set; }

        public byte ModuleAddress { get; private set; }
    }
}
