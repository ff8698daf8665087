/*
 * Builds a single SDO request for the restore-defaults subindex of the CAN settings object, and
 * finishes once the module replies for that same subindex.
 */
using static ELBELIA.Devices.VCG.VCG;
using static ELBELIA.Devices.VCG.VCG.Sdo;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <inheritdoc />
    public class FactoryResetCommand : SDOCommand<IVCGModule, CanSettings>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryResetCommand"/> class.
        /// </summary>
        /// <param name="module"></param>
        public FactoryResetCommand(IVCGModule module) : base(Sdo.CanSettingsIndex, 18, module)
        {
            Timeout = 6000;
        }
        #endregion

        protected internal override CanData SendData
        {
            get
            {
                // The fixed value 8743 is packed little-endian and sent as the payload of the
                // restore-defaults request.
                var data = EndianAwareBitConverter.GetBytes(8743, Endianness.LittleEndian);
                return CanData.CreateSdoRequest(true, Sdo.CanSettingsIndex, (byte)CanSettings.RestoreDefaults, data, ReceiverNodeId);
            }
        }

        protected override void ProcessSdoReply( CanDataReceivedEventArgs args )
        {
            // A reply for any other subindex is ignored, so the command keeps waiting for the
            // restore-defaults reply.
            if (args.Data.SubIndex != (byte)CanSettings.RestoreDefaults) return;

            args.Handled = true;
            CompleteCommand();
        }
    }
}
