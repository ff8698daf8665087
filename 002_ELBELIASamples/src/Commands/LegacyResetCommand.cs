/*
 * Sends a reset request with command ID 0x01 to a module address, then completes when a reply from
 * the expected node arrives with command ID 0x08 in its low seven bits. AwaitBootup adds a further
 * pending result and starts the timeout without sending any message.
 */
namespace ELBELIA.Samples.Commands
{
	using ELBELIA.Devices;
	using ELBELIA.Devices.Commands;

	public class LegacyResetCommand : ServiceVCGCommand
	{
		private byte _expectedNodeID;

		public LegacyResetCommand(ModuleInterface module)
			: base(1, module)
		{
			this.ReceiverNodeId = 0x00;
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

			// Masking with 0x7F ignores the top bit of the command ID, so a reply with that bit
			// set still matches.
			if (args.Data.Sender == this._expectedNodeID && (args.Data.CommandId & 0x7F) == 0x08)
			{
				args.Handled = true;
				this.CompleteCommand(false);
			}
		}

		public IDeviceCommandResult ExecuteReset(byte? address = null, byte? expectedNodeId = null)
		{
			// The expected sender falls back to the target address, then to the module's address.
			// NodeIdCommand passes a separate expected ID when the node answering at one address
			// should come back under another.
			this._expectedNodeID = expectedNodeId ?? address ?? this.Module.Address;
			var message = new CanData(0x01, address ?? this.Module.Address, new byte[0]);
			return this.Send(false, CanCommandType.Normal, message, 5 * 1000);
		}

		public IDeviceCommandResult AwaitBootup(int timeout = 5 * 1000)
		{
			var result = new DeviceCommandResult(this.CommandKey);
			this.AddPendingResult(result);
			this.TimeoutProvider.Start(timeout);
			return result;
		}
	}
}
