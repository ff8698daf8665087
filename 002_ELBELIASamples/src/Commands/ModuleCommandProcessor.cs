/*
 * Moves CAN traffic between an attached port and command objects. Send records a command as
 * pending unless its type is NoReply, then writes its frame. Each received frame goes first to
 * pending commands and then, if still unhandled, to registered handlers, stopping at the first
 * that sets Handled. A timer resends cyclical commands whose interval has elapsed, but only while
 * the port is open. Enable or EnableAsync attaches the port that writes and event subscriptions
 * use, and Disable and Dispose stop the timer and release the port.
 */
namespace ELBELIA.Samples.Commands
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Threading.Tasks;
	using ELBELIA.Devices;
	using ELBELIA.Devices.VCG.Commands;
	using JS.Common;

	/// <summary>
	/// Command processor handles serializing command classes into CAN messages
	/// and routing CAN responses to command instances.
	/// </summary>
	public class ModuleCommandProcessor : IVCGCommandProcessor, IDisposable
	{
		private readonly HighPrecisionTimer _cyclicalTimer;
		/// <summary>
		/// Commands awaiting a reply, guarded by locking the list itself. Commands are removed once
		/// a frame finds them no longer pending, or when they fail.
		/// </summary>
		private readonly List<VCGCommand> _pendingCommands = new List<VCGCommand>();
		private readonly List<VCGCommand> _handlers = new List<VCGCommand>();
		private readonly List<VCGCommand> _cyclicalCommands = new List<VCGCommand>();
		/// <summary>
		/// Snapshot of _handlers, so the receive path can run handlers outside the lock. It is
		/// cleared whenever a handler is added.
		/// </summary>
		private VCGCommand[] _handlersCache;
		private ICanPortManager _portManager;
		private PortHandle _portHandle;
		private EventHandler<CanErrorReceivedEventArgs> _canErrorReceived;

		public IDeviceLogger Logger { get; }

		public ModuleInterface Parent { get; }

		public ModuleCommandProcessor(ModuleInterface parent, ICanPortManager portManager, IDeviceLogger logger)
		{
			this.Parent = parent;
			this.Logger = logger;
			// Each timer tick calls TransmitCyclicalCommands, which does nothing while the port is
			// closed.
			this._cyclicalTimer = new HighPrecisionTimer(50, param => this.TransmitCyclicalCommands(), null);
			this._portManager = portManager;
		}

		private void TransmitCyclicalCommands()
		{
			if (!this.IsEnabled)
			{
				return;
			}

			lock (this._cyclicalCommands)
			{
				foreach (var cyclicalCommand in this._cyclicalCommands)
				{
					var timeSinceLastSend = cyclicalCommand.LastSendElapsed.TotalMilliseconds;
					// The comparison is lifted to nullable double, so a null interval compares
					// false and the command is not sent from here.
					if (timeSinceLastSend >= (double?)cyclicalCommand.CyclicalSendInterval)
					{
						cyclicalCommand.Send();
					}
				}
			}
		}

		/// <summary>
		/// The error is logged and forwarded to subscribers on the port's thread, and only then is
		/// Parent.ProcessCanError moved to the thread pool. Because the method is async void, no
		/// caller observes an exception from it.
		/// </summary>
		private async void OnCanErrorReceived(object sender, CanErrorReceivedEventArgs e)
		{
			this.Logger.WarnFormatted("Received a CAN error {0}", e.Error);
			this._canErrorReceived?.Invoke(sender, e);

			// Offload data processing off the communication thread to not block incoming data.
			await Task.Run(() => this.Parent.ProcessCanError(e));
		}

		protected internal void RegisterCommandHandler(VCGCommand handler)
		{
			if (!handler.IsHandler)
			{
				this.Logger.Warn($"{handler.Name} IsHandler property did not designate it as a command handler when it was explicitly registered with the command processor as a handler");
			}

			if (this.IsEnabled)
			{
				this.Logger.Debug($"{handler.Name} was registered after command processor was enabled");
			}

			lock (this._handlers)
			{
				// Clearing the cache makes the next received frame rebuild it with the new
				// handler.
				this._handlers.Add(handler);
				this._handlersCache = null;
			}
		}

		public ICanPort CanPort => this.PortHandle?.Port;

		public bool IsEnabled => this.CanPort?.IsOpen ?? false;

		public PortHandle PortHandle
		{
			get => this._portHandle;
			set
			{
				// Handlers are detached from the old port before the new one is stored, so only
				// the current port feeds this processor. Assigning null just detaches.
				if (this.CanPort != null)
				{
					this.CanPort.CanDataReceived -= this.OnCanDataReceived;
					this.CanPort.CanErrorReceived -= this.OnCanErrorReceived;
				}

				this._portHandle = value;

				if (this.CanPort != null)
				{
					this.CanPort.CanDataReceived += this.OnCanDataReceived;
					this.CanPort.CanErrorReceived += this.OnCanErrorReceived;
				}
			}
		}

		public void Dispose()
		{
			ICollection<VCGCommand> pendingCommandsCopy;
			lock (this._pendingCommands)
			{
				pendingCommandsCopy = this._pendingCommands.ToArray();
			}

			if (pendingCommandsCopy.Count > 0)
			{
				this.Logger.Warn($"{this._pendingCommands.Count} commands were pending when the command processor was disposed");
			}

			foreach (var command in pendingCommandsCopy)
			{
				this.Logger.Warn($"Failing pending command {command.Name} because the command processor is disposing");
				// Commands are failed from the copy, outside the lock.
				command.FailCommand(new DeviceCommandException("The command processor was disposed"), false);
			}

			this.Logger.Info("Stopping command processor");
			if (this.IsEnabled)
			{
				this.Disable();
			}

			this._cyclicalTimer.Dispose();
			this.Logger.Debug("Disposed command processor");
		}

		public void Enable()
		{
			if (this.IsEnabled)
			{
				return;
			}

			// Assigning PortHandle subscribes to the new port's events before the timer starts.
			this.PortHandle = this._portManager.GetPort();
			this._cyclicalTimer.Start();
		}

		public async Task EnableAsync()
		{
			if (this.IsEnabled)
			{
				return;
			}

			this.PortHandle = await this._portManager.GetPortAsync();
			this._cyclicalTimer.Start();
		}

		public void Disable()
		{
			if (!this.IsEnabled)
			{
				return;
			}

			// The timer stops first, then the handle is detached from the events and only then
			// disposed.
			this._cyclicalTimer.Stop();
			var handle = this.PortHandle;
			this.PortHandle = null;
			handle?.Dispose();
		}

		public event EventHandler<CanErrorReceivedEventArgs> CanErrorReceived
		{
			// Subscriptions are kept by this processor and forwarded from whichever port is
			// currently attached.
			add => this._canErrorReceived += value;
			remove => this._canErrorReceived -= value;
		}

		public int Send(VCGCommand command, CanData data = null, CanCommandType? type = null)
		{
			lock (this._pendingCommands)
			{
				// Any type other than NoReply, including null, puts the command in the pending
				// list.
				if (type != CanCommandType.NoReply)
				{
					this._pendingCommands.Add(command);
				}

				// The write happens inside the lock, after the command is listed as pending, so a
				// fast reply can find it. Data defaults to the command's own SendData.
				var bytesSent = this.CanPort.Write(data ?? command.SendData);
				return bytesSent;
			}
		}

		private void OnCanDataReceived(object sender, CanDataReceivedEventArgs e)
		{
			// Frames already handled by another subscriber, or carrying no data, are ignored.
			if (e.Handled || e.Data == null)
			{
				return;
			}

			var watch = Stopwatch.StartNew();

			VCGCommand vcgCommand = null;
			try
			{
				vcgCommand = this.ProcessPendingCommands(e);
				if (e.Handled)
				{
					return;
				}

				vcgCommand = this.ProcessCommandHandlers(e);
			}
			finally
			{
				// Processing over 60 ms is logged with the name of the command that handled the
				// frame, or an empty name if none did.
				if (watch.ElapsedMilliseconds > 60)
				{
					this.Logger.Warn($"It took {vcgCommand?.Name} {watch.ElapsedMilliseconds} ms to process {e.Data}. Consider processing data on its own thread");
				}
			}
		}

		private VCGCommand ProcessCommandHandlers(CanDataReceivedEventArgs e)
		{
			IEnumerable<VCGCommand> cache;

			lock (this._handlers)
			{
				// The snapshot is rebuilt when it has been cleared or when its length differs from
				// the list.
				if (this._handlersCache == null || this._handlersCache.Length != this._handlers.Count)
				{
					this._handlersCache = this._handlers.ToArray();
				}

				cache = this._handlersCache;
			}

			foreach (var handler in cache)
			{
				// A handler is offered the frame when its node ID equals the frame's sender or
				// receiver, or is zero, which matches every frame. For example, ID 0x12 sees
				// frames from or to 0x12.
				if (handler.ReceiverNodeId == e.Data.Sender || handler.ReceiverNodeId == e.Data.Receiver ||
				    handler.ReceiverNodeId <= 0 ||
				    handler.ReceiverNodeId == 0)
				{
					handler.ProcessReply(e);
				}

				// Handled is checked after every handler, offered or not, so the loop stops at the
				// first one that claims the frame.
				if (e.Handled)
				{
					return handler;
				}
			}

			return null;
		}

		private VCGCommand ProcessPendingCommands(CanDataReceivedEventArgs e)
		{
			VCGCommand[] pendingCommandsCopy;
			lock (this._pendingCommands)
			{
				pendingCommandsCopy = this._pendingCommands.ToArray();
			}

			foreach (var pendingCommand in pendingCommandsCopy)
			{
				if (pendingCommand.IsPending)
				{
					if (pendingCommand.ReceiverNodeId == e.Data.Sender ||
					    pendingCommand.ReceiverNodeId == e.Data.Receiver ||
					    pendingCommand.ReceiverNodeId <= 0 || pendingCommand.ReceiverNodeId == 0)
					{
						pendingCommand.ProcessReply(e);
					}
				}
				else
				{
					// the command was completed or cancelled
					this.Logger.Debug($"{pendingCommand.PendingCommandName} is no longer pending and will be removed");
				}

				// A command that was already finished, or finished while processing this frame, is
				// removed. Commands still pending stay listed for later frames.
				if (!pendingCommand.IsPending)
				{
					lock (this._pendingCommands)
					{
						this._pendingCommands.Remove(pendingCommand);
					}
				}

				if (e.Handled)
				{
					if (pendingCommand.IsPending)
					{
						this.Logger.Debug($"Command {pendingCommand.PendingCommandName} is still pending even after handling the data");
					}

					return pendingCommand;
				}
			}

			return null;
		}

		/// <summary>
		/// The returned task is already completed, and the failed command is dropped from pending
		/// before it is logged and reported to the parent.
		/// </summary>
		public Task<ErrorEventArgs> NotifyCommandFailed(VCGCommand vcgCommand)
		{
			lock (this._pendingCommands)
			{
				this._pendingCommands.Remove(vcgCommand);
			}

			this.Logger.Error($"Command '{vcgCommand.Name}({vcgCommand.PendingCommandName})' failed", vcgCommand.Exception);
			this.Parent.NotifyWarningOccurred(new WarningEventArgs($"Command '{vcgCommand.Name}({vcgCommand.PendingCommandName})' failed."));
			return Task.FromResult(new ErrorEventArgs("Command failed.", vcgCommand.Exception));
		}

		public void ActivateCommands(VCGCommandRegistry commandRegistry)
		{
			var numCommandsActivated = 0;
			foreach (var command in commandRegistry)
			{
				this.ActivateCommand(command);
				++numCommandsActivated;
			}

			this.Logger.Debug($"Activated {numCommandsActivated} VCG commands");
		}

		public void ActivateCommand(VCGCommand command)
		{
			if (command.IsHandler)
			{
				this.RegisterCommandHandler(command);
			}

			// A command with a positive interval joins the cyclical list, whether or not it is
			// also a handler.
			if (command.CyclicalSendInterval > 0)
			{
				lock (this._cyclicalCommands)
				{
					this._cyclicalCommands.Add(command);
				}
			}
		}
	}
}
