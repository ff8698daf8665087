/*
 * Base for SDO commands on a single object index whose subindices are named by an enum T2. Reads
 * and writes take an enum member, record a pending command name and pass the member's numeric
 * value as a byte to the SDOCommand base. Like ServiceVCGCommand, it follows module address
 * changes by shifting a nonzero receiver node ID by the address difference.
 */
using System;
using System.Threading.Tasks;

using ELBELIA.Devices;
using ELBELIA.Devices.VCG.Commands;

using JS.Common;

namespace ELBELIA.ServiceApp.Commands
{
    public abstract class StandaloneSDOCommand<T2> : SDOCommand
        where T2 : struct, IConvertible
    {
        /// <summary>
        /// The single index is wrapped in a one-element array because the base takes an array of
        /// indices.
        /// </summary>
        protected StandaloneSDOCommand(short sdoIndex, int commandKey, ModuleInterface module)
            : base(new[] { sdoIndex }, commandKey, module)
        {
            module.AddressChanged += HandleAddressChange;
        }

        public new ModuleInterface Device => (ModuleInterface)base.Device;

        private void HandleAddressChange(object sender, ValueChangedEventArgs<byte> args)
        {
            if (ReceiverNodeId != 0)
            {
                ReceiverNodeId = (byte)(ReceiverNodeId + args.NewValue - args.OldValue);
            }
        }

        public new Task<IDeviceCommandResult> ReadAsync(T2 subIndex)
        {
            // The struct, IConvertible constraint also admits primitives such as int, so the enum
            // requirement is checked here at run time and fails before anything is sent.
            if (!typeof(T2).IsEnum)
            {
                throw new ArgumentException($"T2 ({typeof(T2)}) must be an enumerated type");
            }

            PendingCommandName = $"READ {Name}({subIndex})";

            // Convert.ChangeType turns the enum member into its numeric value as a byte; a member
            // whose value lies outside 0 to 255 throws OverflowException.
            return base.ReadAsync((byte)Convert.ChangeType(subIndex, typeof(byte)));
        }

        public new DeviceCommandResult Read(T2 subIndex)
        {
            if (!typeof(T2).IsEnum)
            {
                throw new ArgumentException($"T2 ({typeof(T2)}) must be an enumerated type");
            }

            PendingCommandName = $"READ {Name}({subIndex})";
            return base.Read((byte)Convert.ChangeType(subIndex, typeof(byte)));
        }

        protected DeviceCommandResult Write<TSetting>(ELBELIA.Devices.DeviceProperties.DeviceSetting<TSetting> setting, T2 subIndex)
            where TSetting : struct
        {
            PendingCommandName = $"WRITE {Name}({setting.Name})";

            // Passes the setting's value and the same subindex to the value overload below.
            return Write(setting.Value, subIndex);
        }

        protected internal DeviceCommandResult Write<TSetting>(TSetting value, T2 subIndex) where TSetting : struct
        {
            PendingCommandName = $"WRITE {Name}({subIndex})";
            // Converted the same way as in Read, so the subindex value must fit in a byte.
            var subIndexAsByte = (byte)Convert.ChangeType(subIndex, typeof(byte));
            return base.Write(value, subIndexAsByte);
        }
    }
}
