/*
 * Reads the grain gage type with the older command protocol and applies a new type through the
 * legacy factory reset. RetrieveType sends 0x78 with control 0x01 and takes byte 1 of the 45-byte
 * reply as the type. StoreType sends nothing itself.
 */
using ELBELIA.Devices;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.VCG;

namespace ELBELIA.Samples.Commands
{
    public class LegacyGrainGageTypeCommand : ServiceVCGCommand, IGrainGageTypeCommand
    {
        public const byte ControlAnalogSettings = 0x01;

        public LegacyGrainGageTypeCommand(ModuleInterface module)
            : base(6, module)
        {
            ReceiverNodeId = module.Address;
        }

        public GrainGageType GrainGageType { get; set; }

        protected internal override CanData SendData { get; }

        protected override CanCommandType Type => CanCommandType.Normal;

        public override bool IsHandler => true;

        protected internal override void ProcessReply(CanDataReceivedEventArgs args)
        {
            if (!IsPending)
            {
                return;
            }

            // Only 45-byte 0x78 replies are accepted. This keeps the 33-byte chassis reply and the
            // 81-byte module coefficient reply, which share the same id, from being read as a
            // type.
            if ((args.Data.CommandId & ~CAN_DIRECTION_MASK) == 0x78 && args.Data.Data.Length == 45)
            {
                GrainGageType = (GrainGageType)args.Data.Data[1];

                args.Handled = true;
                CompleteCommand();
            }
        }

        public IDeviceCommandResult RetrieveType()
        {
            var data = new CanData(0x78, ReceiverNodeId, new[] { ControlAnalogSettings });
            return Send(false, CanCommandType.Normal, data);
        }

        public IDeviceCommandResult StoreType(GrainGageType type)
        {
            // If this reset is LegacyFactoryResetCommand, it sends the type held by
            // Module.Commands.GrainGageType. The value set here reaches the module only when that
            // property resolves to this instance.
            GrainGageType = type;

            return Module.LegacyCommands.FactoryReset.ExecuteReset();
        }
    }
}
