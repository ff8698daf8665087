using ELBELIA.Devices.Commands;
using ELBELIA.Devices.Properties;
using JS.Common;
using Resources = ELBELIA.Devices.VCG.Properties.Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    /// Owns the CAN port subscription. Incoming frames go to pending commands, then to handlers,
    /// and cyclic commands are resent from a 50 ms timer.
    /// </summary>
    public class VCGCommandProcessor : IVCGCommandProcessor, IDisposable
    {
        private readonly HighPrecisionTimer _cyclicalTimer;
        public IVCGDevice Parent { get; }

        public IDeviceLogger Logger { get; }

        private readonly List<VCGCommand> _pendingCommands = new List<VCGCommand>();
        private VCGCommand[] _handlersCache;
        private readonly List<VCGCommand> _handlers = new List<VCGCommand>();
        private readonly List<VCGCommand> _cyclicalCommands = new List<VCGCommand>();
        private readonly bool _createdPort;
        private readonly bool _portAlreadyOpen;

        public VCGCommandProcessor(IVCGDevice parent, IDeviceLogger logger, ICanPort port = null)
        {
            Parent = parent;
            Logger = logger;

            // The port is disposed on Dispose if this class created it or if it was closed when
            // passed in; a port that was already open is left open.
            if (port == null)
                _createdPort = true;
            else
                _portAlreadyOpen = port.IsOpen;

            CanPort = port ?? new SerialCanPort(logger);
            CanPort.CanDataReceived += OnCanDataReceived;
            CanPort.CanErrorReceived += OnCanErrorReceived;
            // Ticks every 50 ms (20 Hz), so a cyclic interval is only honored to within about one
            // tick. For example, a 120 ms interval fires after 150 ms.
            _cyclicalTimer = new HighPrecisionTimer(50, param => TransmitCyclicalCommands()); // 20 Hz update rate for checking if commands need to cycle.
        }

        private void TransmitCyclicalCommands() // Many overwrite commands store the LastSent to resend the same message periodically, but in other cases you have to override CompleteCommand to make sure cyclicals aren't removed from the list to be cycled
        {
            if(!IsEnabled)
            {
                Logger.Warn("Command processor is not enabled so cyclical commands will not be transmitted");
                return;
            }

            // VCGDevice sets its CommandProcessor to this to send intial commands like zero configuration which will also try to log heartbeats before isenabled is set to true. Otherwise, we don't care about constantly sending them if not enabled
            if(!Parent.IsEnabled && !Parent.IsEnabling && Parent.CommandProcessor == this)
            {
                Logger.Debug("Parent device is not enabled so command processor will not transmit cyclical commands");
                return;
            }

            // Send runs under this lock and may take the command's lock and the pending lock, so
            // ActivateCommand must not hold those while adding to the list.
            lock(_cyclicalCommands)
            {
                foreach(VCGCommand cyclical in _cyclicalCommands)
                {
                    if(cyclical.LastSendElapsed.TotalMilliseconds >= cyclical.CyclicalSendInterval)
                        cyclical.Send(); // OVerwrite retries don't really exists so do a normal send to restart watchdog and last sending timer
                }
            }
        }

        /// <summary>
        /// The async void handler lets the port event return at once; any exception from
        /// ProcessCanError is caught and logged here.
        /// </summary>
        private async void OnCanErrorReceived(object sender, CanErrorReceivedEventArgs e)
        {
            Logger.WarnFormatted("Received a CAN error {0}", e.Error);
            try
            {
                await Task.Run(() => Parent.ProcessCanError(e));
            }
            catch(Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        protected internal void RegisterCommandHandler(VCGCommand handler)
        {
            if(!handler.IsHandler)
                Logger.Warn(handler.Name + " IsHandler property did not designate it as a command handler when it was explicitly registered with the command processor as a handler");

            if(IsEnabled)
                Logger.Debug(handler.Name + " was registered after command processor was enabled");

            lock(_handlers)
            {
                _handlers.Add(handler);
                _handlersCache = null;
            }
        }

        public ICanPort CanPort { get; }

        public bool EnableAdvancedDebugLogging { get; set; }

        public void Dispose()
        {
            ICollection<VCGCommand> pending;
            lock(_pendingCommands)
                pending = _pendingCommands.ToArray();

            // Commands are failed without waiting; their failure handling may still run after the
            // port has been disposed.
            if(pending.Count > 0)
                Logger.Warn($"{_pendingCommands.Count} commands were pending when the command processor was disposed");

            foreach(var cmd in pending)
            {
                Logger.Warn("Failing pending command " + cmd.Name + " because the command processor is disposing");
                cmd.FailCommand(new DeviceCommandException("The command processor was disposed"));
            }

            Logger.Info("Stopping command processor");
            _cyclicalTimer.Stop();
            _cyclicalTimer.Dispose();
            CanPort.CanDataReceived -= OnCanDataReceived;
            CanPort.CanErrorReceived -= OnCanErrorReceived;
            if(_createdPort || !_portAlreadyOpen)
                CanPort.Dispose();

            Logger.Debug("Disposed command processor");
        }

        public bool IsEnabled => CanPort.IsOpen;

        public void Enable()
        {
            if(!_portAlreadyOpen)
                CanPort.Open();
            else
                Logger.Info("Can port was already opened on CommandProcessor");
            _cyclicalTimer.Start();
        }

        /// <summary>
        /// Not subscribed anywhere in this class. When it runs it unsubscribes itself before
        /// starting the timer, so it fires only once.
        /// </summary>
        private void WhenParentIsEnabled(object sender, EnabledEventArgs e)
        {
            Parent.Enabled -= WhenParentIsEnabled;
            _cyclicalTimer.Start();
        }

        public event EventHandler<CanErrorReceivedEventArgs> CanErrorReceived
        {
            add => CanPort.CanErrorReceived += value;
            remove => CanPort.CanErrorReceived -= value;
        }

        public int Send(VCGCommand command, CanData data = null, CanCommandType? type = null)
        {
            lock(_pendingCommands)
            {
                // Non-overwrite commands are added to pending before the write so that a fast
                // reply finds them; the same command can appear more than once.
                if(type == null || type != CanCommandType.WriteOverwrite)
                    _pendingCommands.Add(command);

                return CanPort.Write(data ?? command.SendData);
            }
        }

        private void OnCanDataReceived(object sender, CanDataReceivedEventArgs e)
        {
            if(e.Handled) // Somebody else already decided to handle this...no other device is going to cross-talk/decide to route it differently because of how CAN port manages this
                return;

            if(e.Data == null) // Merely means the port received something it doesn't know about
                return;

            var timer = Stopwatch.StartNew();
            VCGCommand cmd = null;
            try
            {
                // Process pending replies first because a command in a host request/response sequence is more relevant to scan data/timeouts/logging info etc. (currently handler responses won't report anything happening)
                cmd = ProcessPendingCommands(e);
                if(e.Handled)
                    return;

                // If no routable pending commands/uncompleted commands exist for this data, let command handlers have at it
                cmd = ProcessCommandHandlers(e);

                if(e.Handled)
                    return;
            }
            finally
            {
                // In case something is wrong or the data has been processing for a long time, we're going to notify the user via debug because it has dangerous potential for system stability
                if(timer.ElapsedMilliseconds > 60)
                    Logger.Warn($"It took {cmd?.Name} {timer.ElapsedMilliseconds} ms to process {e.Data}. Consider processing data on its own thread"); // Otherwise we'll run of the buffer and never catch up to the data
            }
            Logger.Debug($"Nothing handled {e.Data}"); // Nobody is interested in this data...just tell debug about it in case it's supposed to be handled
        }

        private VCGCommand ProcessCommandHandlers(CanDataReceivedEventArgs e)
        {
            IEnumerable<VCGCommand> handlers;
            lock(_handlers)
            {
                // The cache is rebuilt when it was cleared or when the counts differ, so handlers
                // can be enumerated outside the lock.
                if(_handlersCache == null || _handlersCache.Length != _handlers.Count)
                    _handlersCache = _handlers.ToArray();
                handlers = _handlersCache;
            }

            foreach(var handler in handlers)
            {
                // A handler gets the frame when its node id matches the sender or receiver, or
                // when it is 0 or lower, which accepts frames from any node.
                if(handler.ReceiverNodeId == e.Data.Sender || handler.ReceiverNodeId == e.Data.Receiver || handler.ReceiverNodeId <= 0 || handler.ReceiverNodeId == VCGCommand.ReceiveAllNodeId)
                    handler.ProcessReply(e); // Don't stop chewing data for other handlers/pending who don't care if this handler responded to it
                if(e.Handled)
                    return handler;
            }

            return null;
        }

        private VCGCommand ProcessPendingCommands(CanDataReceivedEventArgs e)
        {
            VCGCommand[] pendingCopy;
            lock(_pendingCommands)
                pendingCopy = _pendingCommands.ToArray();

            foreach(var cmd in pendingCopy)
            {
                // Commands that are no longer pending are not given the frame and are pruned
                // below. The check after ProcessReply also removes commands that completed while
                // processing this frame.
                if(cmd.IsPending)
                {
                    if(cmd.ReceiverNodeId == e.Data.Sender || cmd.ReceiverNodeId == e.Data.Receiver || cmd.ReceiverNodeId <= 0 || cmd.ReceiverNodeId == VCGCommand.ReceiveAllNodeId)
                        cmd.ProcessReply(e);
                }
                else
                {
                    Logger.Debug(cmd.PendingCommandName + " is no longer pending and will be removed");
                }

                // Remove finishing for CanCommandType.WriteOverwrite but don't need it here because the ProcessReply override is where it's decided to be removed from pending if there's nothing else pending
                if(!cmd.IsPending) // If too long has past (just completed) with no response and decided to time-out
                {
                    lock(_pendingCommands)
                        _pendingCommands.Remove(cmd);
                }

                if(e.Handled) // Some command somewhere decided to handle it and will cause e.Data to lock in on that command (which data binds to the identifying properties of the command) so _pendingCommands can't look at this command or data anymore - watchdog isn't set after these commands are done. Some commands might expect multiple responses which is why they're still pended when their first/not complete response comes back.
                {
                    if(cmd.IsPending)
                        Logger.Debug("Command " + cmd.PendingCommandName + " is still pending even after handling the data");

                    return cmd;
                }
            }

            return null;
        }

        public async Task<ErrorEventArgs> NotifyCommandFailed(VCGCommand vcgCommand)
        {
            // The command is removed first so that incoming frames stop reaching it while the
            // parent decides.
            lock(_pendingCommands)
                _pendingCommands.Remove(vcgCommand);

            Logger.Error($"Command '{vcgCommand.Name}({vcgCommand.PendingCommandName})' failed", vcgCommand.Exception);

            // Parent devices will inspect the command and make a decision (they can add a property for the user to set (ErrorEventArgs.RetryCommands or not) or automatically decide
            var t = Task.Run(() => Parent.NotifyCommandFailed(vcgCommand));
            try
            {
                return await t;
            }
            catch(Exception ex)
            {
                Logger.Error(ex.Message, ex);
                Parent.NotifyWarningOccurred(new WarningEventArgs("Command '" + vcgCommand.Name + "(" + vcgCommand.PendingCommandName + ")' failed." + @"\n" + ex.Message));
                return null;
            }
        }

        public void ActivateCommands(VCGCommandRegistry commandRegistry)
        {
            int registered = 0;
            foreach(VCGCommand command in commandRegistry)
            {
                ActivateCommand(command);
                registered++;
            }

            Logger.Debug(String.Format("Activated {0} VCG commands", registered));
        }

        public void ActivateCommand(VCGCommand command)
        {
            if(command.IsHandler)
                RegisterCommandHandler(command);

            // Only a positive interval adds the command to the cycle; a null interval is never
            // cycled. Adding the same command twice makes it cycle twice.
            if(command.CyclicalSendInterval > 0)
            {
                lock(_cyclicalCommands)
                    _cyclicalCommands.Add(command);
            }
        }
    }
}
