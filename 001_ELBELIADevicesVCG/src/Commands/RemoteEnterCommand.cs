/*
 * Listens for remote enter messages from a VCG device. While collection is enabled, it raises the
 * cycle-requested event, and on an H2GrainGage it also raises the remote-enter event.
 */
using System;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    ///     Responds to the remote enter messages sent by the <see cref="IVCGDevice" />.
    /// </summary>
    /// <seealso cref="ELBELIA.Devices.VCG.Commands.VCGCommand" />
    public class RemoteEnterCommand : H2VCGCommand<VCGDevice>
    {
        public RemoteEnterCommand(VCGDevice grainGageDevice)
            : base(H2VCGCommandKeys.RemoteEnter, grainGageDevice)
        {
            ReceiverNodeId = 0;
        }

        protected internal override CanData SendData => null;

        /// <inheritdoc />
        public override bool IsHandler => true;

        protected override CanCommandType Type => CanCommandType.EmergencyMessage;

        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            // Messages that are already handled are left untouched. So are messages whose command
            // id differs, in its low seven bits, from the one this command expects.
            if (args.Handled)
                return;

            if ((args.Data.CommandId & 0x7F) != 0x7E)
            {
                return;
            }

            Logger.Info("Received remote enter press");

            if (H2.CollectionEnabled)
            {
                H2.RaiseCycleRequested();
                var h2gg = H2 as H2GrainGage;
                h2gg?.RaiseRemoteEnterPressed();
            }
            else
            {
                Logger.Info("Ignored remote enter press: Collection NOT Enabled");
            }

            // The press is marked handled even when it is ignored because collection is off.
            args.Handled = true;
        }
    }
}
