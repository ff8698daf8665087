/*
 * Changes a module's CAN node ID by sending a set-node-ID frame that carries the module's serial
 * number and the new ID. SetNodeId first refreshes the serial, then sends, and ProcessReply
 * records which node answered. If that node's ID differs from the requested one, a node reset is
 * issued and awaited before the returned result completes.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.Commands;

namespace ELBELIA.ServiceApp.Commands
{
	public class NodeIdCommand : ServiceVCGCommand
	{
		private byte _newNodeId;
		private byte _responseNodeId;

		public NodeIdCommand(ModuleInterface module) : base(5, module)
		{
			// A receiver ID of zero makes the command processor offer every frame to this command.
			ReceiverNodeId = 0;
		}

		protected internal override CanData SendData { get; }

		protected override CanCommandType Type => CanCommandType.Normal;

		public override bool IsHandler => true;

		protected internal override void ProcessReply(CanDataReceivedEventArgs args)
		{
			if (!IsPending)
			{
				return;
			}

			// Only the low four bits of the sender are compared, and the high bit of the command
			// ID is masked. Example: requesting 0x23 and hearing from 0x13 matches, storing 0x13.
			if ((args.Data.Sender & 0xF) == (_newNodeId & 0xF) && (args.Data.CommandId & 0x7F) == CanKernelCommandIds.SetNodeId)
			{
				_responseNodeId = args.Data.Sender;
				args.Handled = true;
				CompleteCommand();
			}
		}

		public IDeviceCommandResult SetNodeId(byte value)
		{
			var result = new DeviceCommandResult();
			// The result is returned at once and completed from this task, so failures are
			// reported through it rather than thrown.
			Task.Run(async () =>
			{
				Logger.Info($"Changing node ID for module from {Module.Address:X} to {value:X}.");
				_newNodeId = value;
				try
				{
					//Get the serial number so that the set node command can have the serial number set to ensure
					//It sets the node ID for the correct module
					await Module.Commands.SerialNumber.RetrieveSerial().AsTask();
				}
				catch (Exception ex)
				{
					result.Complete(new Exception("Set NodeID command failed failed to refresh serial number.", ex),
						false);
					return;
				}

				// Payload is the serial padded with spaces or cut to 8 bytes, then the new ID;
				// e.g. AB12 with 0x23 gives AB12, four spaces, 0x23.
				var serial = Encoding.ASCII.GetBytes(Module.RawSerial.PadRight(8, ' '));
				var serialData = new byte[9];
				Array.Copy(serial, serialData, Math.Min(serial.Length, 8));
				serialData[8] = value;
				var sendResult = Send(false, CanCommandType.Normal,
					new CanData(CanKernelCommandIds.SetNodeId, Module.Address, serialData));
				try
				{
					await sendResult.AsTask().ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					result.Complete(new Exception("Set NodeID command failed.", ex), false);
					return;
				}

				if (_responseNodeId != _newNodeId)
				{
					var resetResult = Module.LegacyCommands.ResetNode.ExecuteReset(_responseNodeId, _newNodeId);
					var waitResult = CommandHandler.Wait(resetResult, true, 5000);
					if (waitResult != CommandHandlerWaitResult.Success)
					{
						result.Complete(new Exception("Reset failed after Node ID change.", resetResult.Exception),
							false);
						return;
					}
				}

				result.Complete(false);
			});
			return result;
		}
	}
}
