using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.VCG.Properties;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    /// Base for CAN commands; two commands are equal only when they share a CommandKey and the same
    /// runtime type, so subclasses can reuse keys without matching each other.
    /// </summary>
    public abstract class VCGCommand : IEquatable<VCGCommand>
    {
        public const byte ReceiveAllNodeId = 0;                 // In J1939, nodeId 0 is an address specific to Engine1, but the VCG can also use this value as a node ID that represents ALL modules on the CAN bus, including other ELBELIA devices if they are connected. For example, PCU could respond to this LightStatus message and set outputs as a result.
        private readonly Stopwatch _lastSendTimer = new Stopwatch();
        private int? _cyclicalSendInterval;
        private readonly List<DeviceCommandResult> _pendingResults = new List<DeviceCommandResult>();
        private CanData _lastSent;
        /// <summary>
        /// Defaults to node 50; a value of 0 (ReceiveAllNodeId) makes the processor route frames
        /// from any sender or receiver to this command.
        /// </summary>
        protected internal byte ReceiverNodeId { get; set; } = 50; // Which node you're receiving data from - the transmitter
        private string _pendingCommandName;

        /// <summary>
        /// Null disables the watchdog for sends that pass no explicit timeout.
        /// </summary>
        public int? Timeout { get; set; } = 1100; // Timeout milliseconds before watchdog timeout occurs
        protected internal abstract CanData SendData { get; }
        protected abstract CanCommandType Type { get; }
        public abstract bool IsHandler { get; }

        protected internal abstract void ProcessReply(CanDataReceivedEventArgs args);

        public TimeoutProvider TimeoutProvider { get; } // Watchdog timeout provider

        protected VCGCommand(int commandKey, IVCGCommunication device)
        {
            Device = device;
            Logger = device.LoggerProvider.GetDeviceLogger(GetDefaultCommandName());
            CommandKey = commandKey;
            TimeoutProvider = new TimeoutProvider();
            TimeoutProvider.TimeoutOccurred += (sender, args) => OnCommandTimeout();
        }

        protected internal int? CyclicalSendInterval // Cyclic send interval in milliseconds
        {
            get { return _cyclicalSendInterval; }
            // Null is still accepted and turns cyclic sending off; zero or negative throws, so a
            // set interval always fires after some elapsed time.
            set
            {
                if (value <= 0)
                    throw new InvalidOperationException("Cyclical interval cannot be less than or equal to 0");
                _cyclicalSendInterval = value;
            }
        }

        public IVCGCommunication Device { get; }

        public IDeviceLogger Logger { get; }

        public virtual string Name => GetDefaultCommandName();

        public int CommandKey { get; }

        public bool IsPending => _pendingResults.Count > 0;

        public Exception Exception { get; private set; }

        public bool FailSilently { get; set; } // When disabling program we are going to fail host command to release the wait on it, but the command hasn't really failed so don't log it

        public bool? OverrideCanRetry { get; set; }


        // Amount of time since something was last sent from this command
        public TimeSpan LastSendElapsed => _lastSendTimer.IsRunning ? _lastSendTimer.Elapsed : TimeSpan.MaxValue;

        protected CanData LastSent
        {
            get { return _lastSent; }
            // Every assignment restarts the send timer, so LastSendElapsed measures from the most
            // recent stored send.
            private set
            {
                _lastSent = value;
                _lastSendTimer.Restart();
            }
        }

        protected CanCommandType LastType { get; private set; }

        /// <summary>
        /// The pending result list doubles as the lock object, so subclasses lock on the same
        /// object that guards pending results.
        /// </summary>
        protected object Gate => _pendingResults;

        protected internal virtual string PendingCommandName
        {
            get { return _pendingCommandName ?? Name; }
            // A non-null name never replaces a non-null one: with advanced debug logging on it
            // logs the old name and then overwrites it, otherwise it keeps the old one. Only null
            // clears it, so the first pending name wins until completion.
            set
            {
                if(_pendingCommandName != null && value != null)
                {
                    if(Device.CommandProcessor?.EnableAdvancedDebugLogging == true)
                        Logger.Debug("CMD: " + _pendingCommandName);
                    else
                        return;
                }
                _pendingCommandName = value;
            }
        }

        public bool Equals(VCGCommand other)
        {
            if(ReferenceEquals(null, other)) return false;
            if(ReferenceEquals(this, other)) return true;
            return CommandKey == other.CommandKey && GetType() == other.GetType();
        }

        public override bool Equals(object obj)
        {
            if(ReferenceEquals(null, obj)) return false;
            if(ReferenceEquals(this, obj)) return true;
            if(obj.GetType() != GetType())
                return false;
            return Equals((VCGCommand)obj);
        }

        /// <summary>
        /// Hashes only the key; commands of different types with the same key collide but are still
        /// unequal.
        /// </summary>
        public override int GetHashCode() => CommandKey;

        public static bool operator ==(VCGCommand left, VCGCommand right) => Equals(left, right);

        public static bool operator !=(VCGCommand left, VCGCommand right) => !Equals(left, right);

        public static DeviceProperty<T> CreateProperty<T>(DevicePropertyMetadata propertyMetadata, DevicePropertyValueMetadata propertyValueMetadata = null, object defaultValue = null, ComponentContainer parent = null, [CallerMemberName] string propertyName = null) => ComponentContainer.CreateProperty<T>(propertyName, propertyMetadata, propertyValueMetadata, defaultValue, parent);

        /// <summary>
        /// The name comes from the type name with "Commands", "Command" and "Handler" removed, e.g.
        /// LightStatusCommand gives "LightStatus" and LightStatusHandler also gives "LightStatus".
        /// </summary>
        private string GetDefaultCommandName() => GetType().Name.Replace("Commands", string.Empty).Replace("Command", string.Empty).Replace("Handler", string.Empty);

        /// <summary>
        /// Generates a VCG specific command result but presents itself as a standard device command result to world so various tasks that don't care about VCG don't have to and
        /// can remain device independent.
        /// </summary>
        /// <returns>A result and awaiter for a command that was sent</returns>
        public IDeviceCommandResult Send() => Send(false, Type);

        protected internal DeviceCommandResult Send(bool isRetry) => Send(isRetry, Type, SendData, Timeout);

        protected DeviceCommandResult Send(bool handler, CanCommandType type, CanData sendData) => Send(handler, type, sendData, null);

        /// <summary>
        /// When data is null, SendData is read, and when timeout is null, Timeout is used.
        /// WriteOverwrite sends never start the watchdog and are never pended.
        /// </summary>
        protected virtual DeviceCommandResult Send(bool isRetry, CanCommandType type, CanData data = null, int? timeout = null)
        {
            DeviceCommandResult result;
            lock(Gate)
            {
                // If retrying, we need to reuse the same CanData otherwise if the command had any random or block counters, the data at send time will then be different and the send will be viewed as new
                if(isRetry && LastSent != null)
                {
                    data = LastSent;
                    type = LastType;
                }

                data = data ?? SendData;

                // Will send during double pending for retries with overwrite
                if (IsPending && !isRetry && type != CanCommandType.WriteOverwrite)
                    Logger.Warn("Command " + Name + " was pending previously");

                // Pend receiving results
                timeout = timeout ?? Timeout;

                // Handle the global timeout if there is one specified for watchdog commands - overwrite writes can still timeout even though isRetry may be false
                if(timeout != null && type != CanCommandType.WriteOverwrite)
                {
                    // A retry keeps the running watchdog and restarts it with the new timeout
                    // instead of warning.
                    if(TimeoutProvider.IsRunning && !isRetry) // Previous watchdog still exists so stop it
                    {
                        Logger.Warn("Previous watchdog existed for '" + Name + "' when it was sent again");
                        TimeoutProvider.Stop();
                    }

                    TimeoutProvider.Start(timeout.Value);
                }

                // Pending command and results will be completed asynchronously
                result = new DeviceCommandResult(CommandKey);
                // Only sends that are not overwrites are stored, so IsPending stays false for pure
                // overwrite commands.
                if(type != CanCommandType.WriteOverwrite)
                    AddPendingResult(result); // Will actually pend; others just don't need to be stored because they don't need to be dealt with when a message is received
                                              // Overwrites and pending other messages make this confusing to understand, the best way to see it is in the TSM. When a command fails, you could get left with a pending default reply (no command or data does not match) from a command that paired up with a read and a watchdog that was sent by host BEFORE another VCG reply has come.
            }

            // Cyclical overwrites keep the data they were first sent with and only restart the send timer
            if(CyclicalSendInterval == null || type != CanCommandType.WriteOverwrite || LastSent == null)
            {
                // A cyclic overwrite keeps the first data it stored; non-cyclic sends and the
                // first cyclic send always replace LastSent and LastType.
                LastSent = data;
                LastType = type;
            }
            else
                _lastSendTimer.Restart();

            // Log debug about the command
            if(CyclicalSendInterval == null || type != CanCommandType.WriteOverwrite || SerialCanPort.CANLoggingEnabled || isRetry)
                Logger.Debug($"OUT: {PendingCommandName} - TTL:{timeout} {data}");

            var cp = Device.CommandProcessor;
            // With no enabled processor the command fails synchronously; the caller still gets the
            // result, which is already completed with the failure.
            if(cp == null || !cp.IsEnabled)
            {
                FailCommand(new DeviceCommandException(Resources.VCGCommand_Send_CAN_port_is_not_connected_to_send_command_ + PendingCommandName), true);
                return result;
            }

            // If command was sent with no replies, honor the timeout - VCGCommandProcessor won't route result because it was sent
            cp.Send(this, data, type);

            // Overwrites need no reply. Non-cyclic ones are fully completed and cleaned up, while
            // cyclic ones only complete this result so the command keeps cycling.
            if(type == CanCommandType.WriteOverwrite)
            {
                if (CyclicalSendInterval == null || CyclicalSendInterval <= 0)
                    CompleteCommand(true); // Nobody is waiting for the result of this since host ignores ack's from the write overwrites, complete it immediately to cleanup
                else
                    result.Complete(true);
            }

            return result;
        }

        protected void AddPendingResult(DeviceCommandResult result)
        {
            lock(Gate)
            {
                _pendingResults.Add(result);                
            }
        }

        /// <summary>
        /// Gets a command result to be completed when <see cref="CompleteCommand(bool)"/> or <see cref="FailCommand(Exception,bool)"/> is called which captures the result.
        /// </summary>
        /// <returns>A pending command result</returns>
        protected DeviceCommandResult GetPendingResult()
        {
            lock(Gate)
                return _pendingResults.FirstOrDefault();
        }

        /// <summary>
        /// Blocks until completion, including any awaited failure decision.
        /// </summary>
        protected internal void CompleteCommand(bool completedSynchronously = false) => CompleteCommand(null, completedSynchronously).Wait();

        protected internal Task FailCommand(Exception ex, bool synchronous = false) => CompleteCommand(ex, synchronous);

        /// <summary>
        /// Pending results are snapshotted under the lock and removed only after the failure
        /// decision, so IsPending stays true while a decision is being made. A result added in the
        /// meantime survives and is logged.
        /// </summary>
        protected virtual async Task CompleteCommand(Exception ex, bool completedSynchronously = false)
        {
            Exception = ex;
            DeviceCommandResult[] pendingResults;
            lock(Gate)
            {
                pendingResults = _pendingResults.ToArray();
                // Stopping the watchdog under the lock means a later timeout sees the command as
                // it is at this moment.
                TimeoutProvider.Stop();
            }

            if(Type != CanCommandType.WriteOverwrite || _lastSendTimer.ElapsedMilliseconds >= 1) // Debug time it took...Except for overwrites...they complete instantly presuming they were acked and only watchdog will time them out
                Logger.Debug($"Completing {Name}({PendingCommandName}) after {_lastSendTimer.ElapsedMilliseconds} ms and {pendingResults.Length} pending results. {ex?.Message}");

            if(pendingResults.Length == 0)
                Logger.Debug("No command pending for " + Name + " when command was completed");

            if(ex != null)
                await NotifyCommandFailed(ex, pendingResults);

            lock(Gate) // Undo lock on success or processing of command failed
            {
                foreach(var result in pendingResults)
                    _pendingResults.Remove(result);

                if(_pendingResults.Count > 0)
                    Logger.Debug("There were still pending results after command " + PendingCommandName + " finished");

                PendingCommandName = null;
            }

            foreach(var result in pendingResults)
            {
                // Skips a result that is already complete; the remaining results are still completed.
                if(result.IsComplete) // Completed in CommandFailed override handler above
                {
                    continue;
                }

                if(ex != null)
                    result.Complete(ex, completedSynchronously);
                else
                    result.Complete(completedSynchronously);
            }
            foreach(var result in pendingResults)
            {
                if(!result.IsDisposed)
                    result.Dispose();
            }
            FailSilently = false;
        }

        public event EventHandler<ErrorEventArgs> PreviewCommandFailed; // If handled this should be set to the type of response expected

        /// <summary>
        /// A handled PreviewCommandFailed event skips the processor and device, but each result is
        /// still given a decision from the event flags: retry first, then abort, otherwise ignore.
        /// </summary>
        protected virtual async Task NotifyCommandFailed(Exception ex, DeviceCommandResult[] pendingResults)
        {
            foreach(var result in pendingResults)
                result.ErrorDecisionPending = true;

            var msg = string.Format(Devices.Properties.Resource.VCGDevice_NotifyCommandFailed_Format, PendingCommandName, ex.Message);
            var e = new ErrorEventArgs(msg, new DeviceCommandException(msg, ex));

            // If this event is handled, all decisions are deferred to the command decision maker writing to the command result below
            RaisePreviewCommandFailed(e); // Call this in any case so event is raised

            if(e.Ignore || e.Retry || e.Abort)
            {
                Logger.Debug("Command failure for '" + PendingCommandName + "' was handled externally. Automatic failure handling will not be performed.");
            }
            else
            {
                var cp = Device.CommandProcessor;
                // Failed locally before sent - close blocking on Send
                if(cp != null)
                {
                    // Keeps an earlier exception so an existing timeout message is not
                    // overwritten.
                    Exception = Exception ?? ex; // Avoid overwrite standard messages like "WaitOnResult timed out" if exception already exists
                    e = await cp.NotifyCommandFailed(this);
                }
                else // Found no command processor or this command wasn't sent from it so the processor isn't concerned about it - local command
                {
                    Logger.Error($"Command processor was not initialzed when command {Name} failed with error {ex}");
                    // Returns null when Device is not a VCGDevice, which leads to ignore.
                    e = (Device as VCGDevice)?.NotifyCommandFailed(this);
                }
            }

            foreach(var result in pendingResults)
            {
                // Notify anyone waiting on completion about a failure...IF handlers didn't finish it locally
                if(!result.ErrorDecisionHandled || !result.HasErrorDecision)
                {
                    if(!result.Disposed)
                    {
                        if(e != null && e.Retry)
                            result.DecideToRetry();
                        else if(e != null && e.Abort)
                            result.DecideToAbort();
                        else // This also gets hit whenever VCGDevice has no standard error handler
                            result.DecideToIgnore(); // Requested error and no host to respond to...just process with no decision. Otherwise the command wait will be unblocked by host.

                        result.ErrorDecisionHandled = true;
                        result.ErrorDecisionPending = false;
                    }
                }
            }
        }

        // Gets called on the timeout thread
        protected virtual void OnCommandTimeout()
        {
            // Runs on the timeout thread. If completion has already cleared the results, the
            // timeout is a no-op.
            lock(Gate)
            {
                if(!IsPending)
                {
                    Logger.Debug("Command '" + Name + "' was no longer pending when timeout occurred");
                    return;
                }
            }

            var timeoutMsg = $"{PendingCommandName} timed out after {TimeoutProvider.Timeout} ms";
            Logger.Warn(timeoutMsg);
            FailCommand(new DeviceCommandTimedOutException(timeoutMsg)).Wait();
        }

        protected async Task<IDeviceCommandResult> WaitAsync(IDeviceCommandResult result, bool waitOnDecision = true, int? timeout = 5000)
        {
            return await Task.Run(() => Wait(result, waitOnDecision, timeout));
        }

        protected IDeviceCommandResult Wait(IDeviceCommandResult result, bool waitOnDecision = true, int? timeout = null)
        {
            // The wait uses the larger of the given timeout and the watchdog timeout, plus a 750
            // ms margin, so the watchdog fails the command first. For example, no timeout with
            // Timeout 1100 and a watchdog of 1100 gives 1850 ms.
            timeout = Math.Max(timeout ?? Timeout ?? 5000, TimeoutProvider.Timeout) + 750;
            CommandHandler.WaitOnResult(result, waitOnDecision, timeout.Value);
            return result;
        }

        protected virtual void RaisePreviewCommandFailed(ErrorEventArgs e) => PreviewCommandFailed?.Invoke(this, e);

        /// <summary>
        /// Each pending result completes with a generic exception and is then dropped; the watchdog
        /// is left as it is.
        /// </summary>
        public virtual void Reset()
        {
            lock(Gate)
            {
                if(_pendingResults.Count > 0)
                {
                    Logger.Warn("Pending commands existed when " + Name + " was reset");
                    foreach(var result in _pendingResults)
                        result.Complete(new DeviceCommandException(), false); // On reset, no matter how we complete it the command is abandoned/reset
                }

                _pendingResults.Clear();
            }
            FailSilently = false;
            PendingCommandName = null;
        }

        protected void AddTimeoutDependency(DevicePropertyTimeoutDependency dep) => TimeoutProvider.AddDependency(dep);

        protected void AddTimeoutDependency(DeviceProperty property, Predicate<DeviceProperty> expression) => TimeoutProvider.AddDependency(property, expression);

        protected void AddTimeoutDependency<T>(DeviceProperty<T> property, Predicate<T> expression) => TimeoutProvider.AddDependency(property, expression);
    }
}
