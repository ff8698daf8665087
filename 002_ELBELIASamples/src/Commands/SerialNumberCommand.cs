/*
 * Reads and writes a module's serial number, keeping the text on the module object. RetrieveSerial
 * sends command 0x0B and stores the ASCII reply, while SetSerial updates the module and sends up
 * to eight ASCII bytes with command 0x0F.
 */
namespace ELBELIA.Samples.Commands
{
	using System;
	using System.Text;
	using ELBELIA.Devices;
	using ELBELIA.Devices.Commands;

	/// <summary>
	/// Represents a command implementing service module interactions.
	/// </summary>
	public class SerialNumberCommand : ServiceVCGCommand
	{
		private const byte GetSerialCommandId = 0x0B;
		private const byte SetSerialCommandId = 0x0F;

		public SerialNumberCommand(ModuleInterface module)
			: base(GetSerialCommandId, module)
		{
			this.ReceiverNodeId = module.Address;
		}

		public string Serial
		{
			get => this.Module.Serial;
			set => this.Module.Serial = value;
		}

		protected internal override CanData SendData { get; }

		protected override CanCommandType Type => CanCommandType.Normal;

		public override bool IsHandler => true;

		protected internal override void ProcessReply(CanDataReceivedEventArgs args)
		{
			if (!this.IsPending)
			{
				return;
			}

			if ((args.Data.CommandId & 0x7F) == GetSerialCommandId)
			{
				// The whole payload is decoded. TrimEnd removes trailing whitespace such as
				// padding spaces, but it does not remove zero bytes.
				this.Serial = Encoding.ASCII.GetString(args.Data.Data).TrimEnd();
				args.Handled = true;
				this.CompleteCommand(false);
			}
			else if ((args.Data.CommandId & 0x7F) == SetSerialCommandId)
			{
				args.Handled = true;
				this.CompleteCommand(false);
			}
		}

		public IDeviceCommandResult RetrieveSerial()
		{
			var message = new CanData(GetSerialCommandId, this.ReceiverNodeId, new byte[0]);
			return this.Send(false, CanCommandType.Normal, message);
		}

		public IDeviceCommandResult SetSerial(string serial)
		{
			if (string.IsNullOrWhiteSpace(serial))
			{
				throw new ArgumentException("Invalid serial");
			}

			this.Serial = serial;

			// Shorter serials are zero-padded to eight bytes; for example, "AB12" is sent as 41 42
			// 31 32 00 00 00 00.
			var values = new byte[8];
			var nameBytes = Encoding.ASCII.GetBytes(serial);
			// The limit counts ASCII bytes, so a serial of nine characters is rejected.
			if (nameBytes.Length > 8)
			{
				throw new ArgumentException("Serial number must be less than or equal to 8 characters.");
			}

			Array.Copy(nameBytes, values, nameBytes.Length);
			var message = new CanData(SetSerialCommandId, this.ReceiverNodeId, values);
			return this.Send(false, CanCommandType.Normal, message);
		}
	}
}
