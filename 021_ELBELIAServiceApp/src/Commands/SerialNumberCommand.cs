/*
 * Reads and writes a module's serial number over CAN, with one command object completing on either
 * the get-serial reply or the set-serial acknowledgement.
 */
using System;
using System.Text;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800;

namespace ELBELIA.ServiceApp.Commands
{
	public class SerialNumberCommand : ServiceVCGCommand
	{
		private const byte SetSerialCommandId = 15;

		public SerialNumberCommand(ModuleInterface module) : base(0x0b, module)
		{
			ReceiverNodeId = module.Address;
		}

		public string Serial { get; private set; }

		internal string RawSerial { get; private set; }

		protected internal override CanData SendData { get; }

		protected override CanCommandType Type => CanCommandType.Normal;

		public override bool IsHandler => true;

		protected internal override void ProcessReply(CanDataReceivedEventArgs args)
		{
			if (!IsPending)
			{
				return;
			}

			if ((args.Data.CommandId & 0x7F) == CanKernelCommandIds.GetSerialNumber)
			{
				// RawSerial keeps the received bytes, including padding; TrimEnd with an empty
				// array strips trailing white space for Serial.
				RawSerial = Encoding.ASCII.GetString(args.Data.Data);
				Serial = RawSerial?.TrimEnd(new char[0]);
				args.Handled = true;
				CompleteCommand();
				return;
			}

			if ((args.Data.CommandId & 0x7F) == SetSerialCommandId)
			{
				args.Handled = true;
				CompleteCommand();
			}
		}

		public IDeviceCommandResult RetrieveSerial()
		{
			return Send(false, CanCommandType.Normal,
				new CanData(CanKernelCommandIds.GetSerialNumber, ReceiverNodeId, new byte[0] { }));
		}

		public IDeviceCommandResult SetSerial(string serial)
		{
			if (string.IsNullOrWhiteSpace(serial))
			{
				throw new ArgumentException("Invalid serial");
			}

			Serial = serial;
			var serialData = new byte[8];
			// Shorter serials are padded with spaces to 8 bytes, e.g. ABC becomes ABC plus five
			// spaces; anything over 8 ASCII bytes is rejected.
			var serialBytes = Encoding.ASCII.GetBytes(serial.PadRight(8, ' '));
			if (serialBytes.Length > 8)
			{
				throw new ArgumentException("Serial number must be less than or equal to 8 characters.");
			}

			Array.Copy(serialBytes, serialData, serialBytes.Length);
			var command = new CanData((byte)SetSerialCommandId, ReceiverNodeId, serialData);
			return Send(false, CanCommandType.Normal, command);
		}
	}
}
