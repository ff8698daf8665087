/*
 * Routes CAN traffic between one port and a set of VCG commands. Outgoing commands go through
 * Send, which records those expecting a reply in a pending list before writing. Each received
 * frame is offered first to pending commands and then, if still unhandled, to registered handler
 * commands. While the port is open, a timer resends commands that have a positive cyclical
 * interval. Enable or EnableAsync attaches a port and starts the timer, Disable reverses both, and
 * Dispose fails whatever is still pending before disabling.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.VCG;
using ELBELIA.Devices.VCG.Commands;
using JS.Common;

namespace ELBELIA.ServiceApp.Commands
{
	public class ModuleCommandProcessor:IVCGCommandProcessor
	{
		private readonly HighPrecisionTimer _cyclicalTimer;
		private readonly ICanPortManager _portManager;
		private readonly List<VCGCommand> _cyclicalCommands = new List<VCGCommand>();
		private readonly List<VCGCommand> _handlers = new List<VCGCommand>();
		/// <summary>
		/// Array snapshot of _handlers read by ProcessCommandHandlers; it is set to null whenever
		/// the list changes, so the next frame rebuilds it.
		/// </summary>
		private VCGCommand[] _handlersCache;

		/// <summary>
		/// Commands sent through Send that still await a reply; entries leave when they stop
		/// pending during reply processing, fail, or are failed by Dispose.
		/// </summary>
		private readonly List<VCGCommand> _pendingCommands = new List<VCGCommand>();

		private PortHandle _portHandle;
		private EventHandler<CanErrorReceivedEventArgs> _canErrorReceived;

		public ModuleCommandProcessor(ModuleInterface parent, ICanPortManager portManager, IDeviceLogger logger)
		{
			Parent = parent;
			Logger = logger;
			// The callback ignores its parameter; ticks only begin once Enable or EnableAsync
			// starts the timer.
			_cyclicalTimer = new HighPrecisionTimer(50, param => TransmitCyclicalCommands());
			_portManager = portManager;
		}

		public IDeviceLogger Logger { get; }

		public ModuleInterface Parent { get; }

		public PortHandle PortHandle
		{
			get { return _portHandle; }
			set
			{
				// Detaching from the old port first keeps a replaced or disposed port from
				// delivering frames into this processor; assigning null only detaches.
				if (CanPort != null)
				{
					//Remove event handlers from the previous CAN object
					CanPort.CanDataReceived -= OnCanDataReceived;
					CanPort.CanErrorReceived -= OnCanErrorReceived;
				}

				_portHandle = value;
				if (CanPort != null)
				{
					//Set event handlers if a CAN object is set
					CanPort.CanDataReceived += OnCanDataReceived;
					CanPort.CanErrorReceived += OnCanErrorReceived;
				}
			}
		}

		public ICanPort CanPort => PortHandle?.Port;

		public bool IsEnabled => CanPort?.IsOpen ?? false;

		public bool EnableAdvancedDebugLogging { get; set; }

		public void Dispose()
		{
			ICollection<VCGCommand> cmds;
			lock (_pendingCommands)
			{
				cmds = _pendingCommands.ToArray();
			}

			if (cmds.Count > 0)
			{
				Logger.Warn($"{_pendingCommands.Count} commands were pending when the command processor was disposed");
			}

			foreach (var command in cmds)
			{
				Logger.Warn($"Failing pending command " + command.Name +
							" because the command processor is disposing");
				command.FailCommand(new DeviceCommandException("The command processor was disposed"), false);
			}

			Logger.Info("Stopping command processor");
			if (IsEnabled)
			{
				Disable();
			}

			_cyclicalTimer.Dispose();
			Logger.Debug("Disposed command processor");
		}
		public void DeactivateCommand(VCGCommand command)
		{
			lock (_handlers)
			{
				// The cache is cleared only when the command was actually registered; a command
				// added twice needs two calls to be removed fully.
				if (_handlers.Remove(command))
				{
					_handlersCache = null;
				}
			}

			lock (_cyclicalCommands)
			{
				_cyclicalCommands.Remove(command);
			}
		}
		public void Enable()
		{
			if (IsEnabled)
			{
				return;
			}

			PortHandle = _portManager.GetPort();
			_cyclicalTimer.Start();
		}
		public event EventHandler<CanErrorReceivedEventArgs> CanErrorReceived
		{
			// Subscriptions are kept by this processor and forwarded from whichever port is
			// currently attached.
			add { _canErrorReceived += value; }
			remove { _canErrorReceived -= value; }
		}

		public int Send(VCGCommand command, CanData data = null, CanCommandType? type = null)
		{
			lock (_pendingCommands)
			{
				// A null type counts as expecting a reply, because only an explicit NoReply skips
				// the pending list.
				if (type != CanCommandType.NoReply)
				{
					_pendingCommands.Add(command);
				}

				// The command is added before writing, under the lock ProcessPendingCommands takes
				// for its snapshot, so a reply always finds it listed. A null data argument sends
				// the command's own SendData.
				return CanPort.Write(data ?? command.SendData);
			}
		}
		public Task<ErrorEventArgs> NotifyCommandFailed(VCGCommand vcgCommand)
		{
			lock (_pendingCommands)
			{
				_pendingCommands.Remove(vcgCommand);
			}

			Logger.Error("Command '" + vcgCommand.Name + "(" + vcgCommand.PendingCommandName + ")' failed",
				vcgCommand.Exception);
			Parent.NotifyWarningOccurred(new WarningEventArgs(
				"Command '" + vcgCommand.Name + "(" + vcgCommand.PendingCommandName + ")' failed."));
			return Task.FromResult(new ErrorEventArgs("Command failed.", vcgCommand.Exception));
		}
		public void ActivateCommands(VCGCommandRegistry commandRegistry)
		{
			var commands = 0;
			foreach (var command in commandRegistry)
			{
				// A command can be both a handler and cyclical; activating it again adds it to
				// each list again.
				ActivateCommand(command);
				commands++;
			}

			Logger.Debug($"Activated {commands} VCG commands");
		}
		public void ActivateCommand(VCGCommand command)
		{
			if (command.IsHandler)
			{
				RegisterCommandHandler(command);
			}

			if (command.CyclicalSendInterval > 0)
			{
				lock (_cyclicalCommands)
				{
					_cyclicalCommands.Add(command);
				}
			}
		}

		private void TransmitCyclicalCommands()
		{
			if (!IsEnabled)
			{
				return;
			}

			lock (_cyclicalCommands)
			{
				foreach (var command in _cyclicalCommands)
				{
					// Example: with an interval of 200, a command last sent 180 earlier is skipped
					// and goes out on a later tick once 200 or more have elapsed. The lock is held
					// across Send, so activation changes wait for the whole pass.
					if (command.LastSendElapsed.TotalMilliseconds >= command.CyclicalSendInterval)
					{
						command.Send();
					}
				}
			}
		}
		private async void OnCanErrorReceived(object sender, CanErrorReceivedEventArgs e)
		{
			Logger.WarnFormatted("Received a CAN error {0}", e.Error);
			// Subscribers run synchronously on the port's event thread; only the parent's error
			// processing moves to the thread pool.
			_canErrorReceived?.Invoke(sender, e);
			await Task.Run(() => { Parent.ProcessCanError(e); });
		}

		protected internal void RegisterCommandHandler(VCGCommand handler)
		{
			// Registration proceeds even when IsHandler is false; the warning only records the
			// mismatch.
			if (!handler.IsHandler)
			{
				Logger.Warn(
					$"{handler.Name} IsHandler property did not designate it as a command handler when it was explicitly registered with the command processor as a handler");
			}

			if (IsEnabled)
			{
				Logger.Debug($"{handler.Name} was registered after command processor was enabled");
			}

			lock (_handlers)
			{
				_handlers.Add(handler);
				_handlersCache = null;
			}
		}

		public async Task EnableAsync()
		{
			if (IsEnabled)
			{
				return;
			}

			PortHandle = await _portManager.GetPortAsync();
			_cyclicalTimer.Start();
		}

		public void Disable()
		{
			if (!IsEnabled)
			{
				return;
			}

			// The timer stops before the port is detached, and the handle is disposed only after
			// the setter has removed the event subscriptions.
			_cyclicalTimer.Stop();
			var port = PortHandle;
			PortHandle = null;
			port?.Dispose();
		}

		private void OnCanDataReceived(object sender, CanDataReceivedEventArgs e)
		{
			if (e.Handled || e.Data == null)
			{
				return;
			}
			var sw = Stopwatch.StartNew();
			VCGCommand handler = null;
			try
			{
				// Pending commands get first claim on a frame; handlers see it only if no pending
				// command set Handled.
				handler = ProcessPendingCommands(e);
				if (e.Handled)
				{
					return;
				}
				handler = ProcessCommandHandlers(e);
			}
			finally
			{
				// The warning names the command that handled the frame, or leaves the name blank
				// when none did.
				if (sw.ElapsedMilliseconds > 60)
				{
					Logger.Warn(
						$"It took {handler?.Name} {sw.ElapsedMilliseconds} ms to process {e.Data}. Consider processing data on its own thread");
				}
			}
		}

		private VCGCommand ProcessCommandHandlers(CanDataReceivedEventArgs e)
		{
			ICollection<VCGCommand> handlers;
			lock (_handlers)
			{
				if (_handlersCache == null || _handlersCache.Length != _handlers.Count)
				{
					_handlersCache = _handlers.ToArray();
				}
				// Dispatch uses the snapshot outside the lock, so registrations made during
				// dispatch take effect from the next frame.
				handlers = _handlersCache;
			}

			foreach (var handler in handlers)
			{
				// A node ID of zero or below accepts every frame; otherwise it must equal the
				// frame's sender or receiver. Dispatch stops at the first handler that marks the
				// frame handled.
				if (handler.ReceiverNodeId == e.Data.Sender ||
					handler.ReceiverNodeId == e.Data.Receiver ||
					handler.ReceiverNodeId <= 0 || handler.ReceiverNodeId == 0)
				{
					handler.ProcessReply(e);
				}

				if (e.Handled)
				{
					return handler;
				}
			}

			return null;
		}

		private VCGCommand ProcessPendingCommands(CanDataReceivedEventArgs e)
		{
			VCGCommand[] cmds;
			lock (_pendingCommands)
			{
				cmds = _pendingCommands.ToArray();
			}

			foreach (var command in cmds)
			{
				if (command.IsPending)
				{
					if (command.ReceiverNodeId == e.Data.Sender ||
						command.ReceiverNodeId == e.Data.Receiver ||
						command.ReceiverNodeId <= 0 || command.ReceiverNodeId == 0)
					{
						command.ProcessReply(e);
					}
				}
				else
				{
					Logger.Debug($"{command.PendingCommandName} is no longer pending and will be removed");
				}

				// Checked after ProcessReply, so a reply that completes a command removes it in
				// the same pass.
				if (!command.IsPending)
				{
					lock (_pendingCommands)
					{
						_pendingCommands.Remove(command);
					}
				}

				if (e.Handled)
				{
					if (command.IsPending)
					{
						Logger.Debug($"Command {command.PendingCommandName} is still pending even after handling the data");
					}
					return command;
				}
			}

			return null;
		}
	}


}
