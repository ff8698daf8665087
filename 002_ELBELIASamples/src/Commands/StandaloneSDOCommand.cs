/*
 * Wraps an SDO command for a single object index, so callers name sub-indices with an enum instead
 * of raw bytes. Each read or write sets PendingCommandName, converts the enum value to a byte and
 * hands off to the base SDO transfer. Like ServiceVCGCommand, it shifts a nonzero ReceiverNodeId
 * along with the module's address.
 */
namespace ELBELIA.Samples.Commands
{
	using System;
	using System.Threading.Tasks;
	using ELBELIA.Devices;
	using ELBELIA.Devices.DeviceProperties;
	using ELBELIA.Devices.VCG;
	using ELBELIA.Devices.Commands;
	using ELBELIA.Devices.VCG.Commands;
	using JS.Common;

	public abstract class StandaloneSDOCommand<T2> : SDOCommand where T2 : struct, IConvertible
	{
		protected StandaloneSDOCommand(short sdoIndex, int commandKey, ModuleInterface module)
			: base(new[] { sdoIndex }, commandKey, module)
		{
			module.AddressChanged += this.HandleAddressChange;
		}

		private void HandleAddressChange(object sender, ValueChangedEventArgs<byte> args)
		{
			if (this.ReceiverNodeId != 0)
			{
				this.ReceiverNodeId = (byte)(this.ReceiverNodeId + args.NewValue - args.OldValue);
			}
		}

		public ModuleInterface Device => (ModuleInterface)base.Device;

		public Task<IDeviceCommandResult> ReadAsync(T2 subIndex)
		{
			// The constraint admits any struct, so the enum requirement is checked at run time;
			// the write methods do not check it.
			if (!typeof(T2).IsEnum)
			{
				throw new ArgumentException($"T2 ({typeof(T2)}) must be an enumerated type");
			}

			this.PendingCommandName = $"READ {this.Name}({subIndex})";
			// Convert.ChangeType throws OverflowException for an enum value outside 0 to 255.
			return base.ReadAsync((byte)Convert.ChangeType(subIndex, typeof(byte)));
		}

		public DeviceCommandResult Read(T2 subIndex)
		{
			if (!typeof(T2).IsEnum)
			{
				throw new ArgumentException($"T2 ({typeof(T2)}) must be an enumerated type");
			}

			this.PendingCommandName = $"READ {this.Name}({subIndex})";
			return base.Read((byte)Convert.ChangeType(subIndex, typeof(byte)));
		}

		protected DeviceCommandResult Write<TSetting>(DeviceSetting<TSetting> setting, T2 subIndex) where TSetting : struct
		{
			this.PendingCommandName = $"WRITE {this.Name}({setting.Name})";
			return this.Write(setting.Value, subIndex);
		}

		protected internal DeviceCommandResult Write<TSetting>(TSetting value, T2 subIndex) where TSetting : struct
		{
			this.PendingCommandName = $"WRITE {this.Name}({subIndex})";
			return base.Write(value, (byte)Convert.ChangeType(subIndex, typeof(byte)));
		}
	}
}
