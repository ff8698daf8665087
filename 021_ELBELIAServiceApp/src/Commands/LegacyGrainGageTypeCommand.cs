/*
 * Reads the module's grain gage type from the analog-settings reply, and changes it by way of the
 * legacy factory reset.
 */
using ELBELIA.Devices;
using ELBELIA.Devices.HM800.Commands;
using ELBELIA.Devices.VCG;
using JS.Common;

namespace ELBELIA.ServiceApp.Commands
{
    public class LegacyGrainGageTypeCommand : ServiceVCGCommand, IGrainGageTypeCommand
    {
        public const byte ControlAnalogSettings = 1;

        public LegacyGrainGageTypeCommand(ModuleInterface module)
            : base(7, module)
        {
            ReceiverNodeId = module.Address;
        }

        protected internal override CanData SendData { get; }

        protected override CanCommandType Type => CanCommandType.Normal;

        public override bool IsHandler => true;

        public GrainGageType GrainGageType { get; set; }

        public IDeviceCommandResult RetrieveType()
        {
            var data = new CanData(AnalogCommandIds.RetrieveSettings, ReceiverNodeId, new[] { ControlAnalogSettings });
            return Send(false, CanCommandType.Normal, data);
        }

        /// <summary>
        /// Nothing is sent here directly. The type is recorded and the legacy factory reset is
        /// started; its analog-settings restore sends the type it reads from
        /// Module.Commands.GrainGageType.
        /// </summary>
        public IDeviceCommandResult StoreType(GrainGageType type)
        {
            GrainGageType = type;
            return Module.LegacyCommands.FactoryReset.ExecuteReset();
        }

        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            if (!IsPending) return;

            // Only a retrieve-settings reply of exactly 45 bytes is accepted, and its byte 1 is
            // the type. Any other reply leaves the command pending.
            if ((args.Data.CommandId & 0x7F) == AnalogCommandIds.RetrieveSettings && args.Data.Data.Length == 45)
            {
                GrainGageType = (GrainGageType)args.Data.Data[1];
                args.Handled = true;
                CompleteCommand(false);
            }
        }
    }
}
