/*
 * Changes a module's CAN node ID. SetNodeId runs on a worker task and first reads the serial back.
 * It then sends the serial, space-padded to eight bytes and followed by the new ID, to the current
 * address, and waits for a command-0x05 reply from a node whose low four bits match the new ID. If
 * the full ID of the replying node differs from the requested one, it resets the node at the
 * replying address and expects the new ID. Each wait lasts up to five seconds, and any failure or
 * exception completes the returned result with an error.
 */
namespace ELBELIA.Samples.Commands
{
	using System;
	using System.Text;
	using System.Threading.Tasks;
	using ELBELIA.Devices;
	using ELBELIA.Devices.Commands;

	/// <summary>
	/// Represents a command implementing service module interactions.
	/// </summary>
	public class NodeIdCommand : ServiceVCGCommand
	{
		private const byte SetNodeIdCommandId = 0x05;
		private const byte ResponseNodeIdCommandId = 0x05;
		private byte _newNodeId;
		private byte _responseNodeId;

		public NodeIdCommand(ModuleInterface module)
			: base(SetNodeIdCommandId, module)
		{
			// With node ID zero, the processor offers every frame to this command, so ProcessReply
			// filters by sender itself.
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

			// Only the low nibble of the sender is compared; for example, requesting 0x23 accepts
			// a reply from 0x13. The full sender is kept for the check after the send.
			if ((args.Data.Sender & 0x0F) == (this._newNodeId & 0x0F) && (args.Data.CommandId & 0x7F) == ResponseNodeIdCommandId)
			{
				this._responseNodeId = args.Data.Sender;
				args.Handled = true;
				this.CompleteCommand(false);
			}
		}

		public IDeviceCommandResult SetNodeId(byte value)
		{
			var result = new DeviceCommandResult(2);

			Task.Run(
				() =>
				{
					try
					{
					this.Logger.Info($"Changing node ID for module from {this.Module.Address:X} to {value:X}.");
					this._newNodeId = value;

					// The serial is read back first, so it keeps the zero padding the module may
					// store; a serial from detection or from SetSerial has its padding trimmed.
					var serialCommand = this.Module.LegacyCommands.SerialNumber.RetrieveSerial();
					if (CommandHandler.Wait(serialCommand, true, 5000) != CommandHandlerWaitResult.Success)
					{
						result.Complete(new Exception("Set NodeID command failed to refresh the serial number.", serialCommand.Exception), false);
						return;
					}

					var serialBytes = Encoding.ASCII.GetBytes(this.Module.Serial.PadRight(8, ' '));
					var messageData = new byte[9];
					// At most eight serial bytes are copied, and byte 8 carries the new node ID.
					// For example, serial "AB12" is sent as "AB12" plus four spaces, then the ID.
					Array.Copy(serialBytes, messageData, Math.Min(serialBytes.Length, 8));
					messageData[8] = value;

					var command = this.Send(false, CanCommandType.Normal, new CanData(SetNodeIdCommandId, this.Module.Address, messageData));
					if (CommandHandler.Wait(command, true, 5000) != CommandHandlerWaitResult.Success)
					{
						result.Complete(new Exception("Set NodeID command failed.", command.Exception), false);
						return;
					}

					// A mismatch here means only the low nibble matched, so the node at the ID
					// that actually replied is reset.
					if (this._responseNodeId != this._newNodeId)
					{
						// Perform a reset at the new node ID
						var cmdResetNode = this.Module.LegacyCommands.ResetNode.ExecuteReset(this._responseNodeId, this._newNodeId);
						if (CommandHandler.Wait(cmdResetNode, true, 5000) != CommandHandlerWaitResult.Success)
						{
							result.Complete(new Exception("Reset failed after Node ID change.", cmdResetNode.Exception), false);
							return;
						}
					}

					result.Complete(false);
					}
					catch (Exception ex)
					{
						result.Complete(ex, false);
					}
				});

			return result;
		}
	}
}
