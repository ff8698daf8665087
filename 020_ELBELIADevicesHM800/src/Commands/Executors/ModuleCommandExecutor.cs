/*
 * Runs commands for one module through a CommandProcessor and sends the module's incoming replies
 * to registered reply handlers. Outgoing commands are keyed by int. Every simple ExecuteCommand
 * overload ends in the six-argument overload, which calls CommandProcessor.ExecuteCommand and logs
 * keys that are still pending. The lock-aware variants call TryLockKey and, when the key is busy,
 * register a callback that re-enters the same private method once the key is released. Incoming
 * replies enter through Parse, which looks up handlers by short command id and tries them in Order
 * until one accepts. Handlers and the watchdog end commands through Finalize. Two dictionaries
 * hold the shared state: reply handlers by reply id and exception transformers by command key.
 */
namespace ELBELIA.Devices.HM800.Commands.Executors {
    using ELBELIA.Devices.Commands;
    using ELBELIA.Devices.HM800.Commands.Handlers;
    using ELBELIA.Devices.HM800.Properties;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Abstract base for a module executor. Subclasses can override WhenCommandFails,
    /// WhenCommandCompletes and both Finalize overloads to add behaviour to the processor's
    /// lifecycle.
    /// </summary>
    public abstract class ModuleCommandExecutor : IModuleCommandFinalizer, IModuleCommandExecutor {
        /// <summary>
        /// Holds at most one transformer per command key, because Dictionary.Add throws on a
        /// duplicate. The ExecuteCommand overloads, ForceExecuteCommand and TransformException all
        /// read it, so a registration affects every later call for that key.
        /// </summary>
        private readonly Dictionary<int, Func<Exception, Exception>> _exceptionTransformers =
            new Dictionary<int, Func<Exception, Exception>>();

        private readonly object _gate = new object();

        /// <summary>
        /// Maps a reply command id to its handlers. A key handler is stored once under each of its
        /// CommandIds, so one instance can sit in several lists. Parse sorts a list in place, so
        /// registration order is not kept once that list has more than one handler.
        /// </summary>
        private readonly Dictionary<short, List<IModuleCommandReplyHandler>> _parsers =
            new Dictionary<short, List<IModuleCommandReplyHandler>>();

        /// <summary>
        /// The processor is created here and owned by this instance. Subscribing the two virtual
        /// handlers in the constructor means subclass overrides see every completion and failure,
        /// before or after any outside subscriber, depending on subscription order.
        /// </summary>
        protected ModuleCommandExecutor(byte moduleAddress, string moduleName, IDeviceLogger logger) {
            CommandProcessor = new CommandProcessor(logger);
            ModuleAddress = moduleAddress;
            ModuleName = moduleName;
            Logger = logger;
            CommandProcessor.CommandCompleted += WhenCommandCompletes;
            CommandProcessor.CommandFailed += WhenCommandFails;
        }


        /// <summary>
        /// Only the class and its subclasses can subscribe. It is raised from WhenCommandFails
        /// through OnPreviewCommandFail, so it fires only while that override still calls base.
        /// </summary>
        protected event EventHandler<CommandFailedEventArgs<int>> PreviewCommandFail;

        /// <summary>
        /// An override that does not call base stops PreviewCommandFail from being raised.
        /// </summary>
        protected virtual void WhenCommandFails(object sender, CommandFailedEventArgs<int> e) {
            OnPreviewCommandFail(e);
        }

        protected virtual void WhenCommandCompletes(object sender, CompletedCommandEventArgs<int> e) {
            //by default do nothing.
        }

        /// <summary>
        /// Nothing is stored here. Add and remove go straight to the processor's event, so
        /// subscribers get exactly the arguments the processor raises.
        /// </summary>
        public event EventHandler<CompletedCommandEventArgs<int>> CommandCompleted {
            add { CommandProcessor.CommandCompleted += value; }
            remove { CommandProcessor.CommandCompleted -= value; }
        }

        public event EventHandler<CommandEventArgs<int>> CommandExecuted {
            add { CommandProcessor.CommandExecuted += value; }
            remove { CommandProcessor.CommandExecuted -= value; }
        }

        public event EventHandler<CommandFailedEventArgs<int>> CommandFailed {
            add { CommandProcessor.CommandFailed += value; }
            remove { CommandProcessor.CommandFailed -= value; }
        }

        public CommandProcessor CommandProcessor { get; private set; }

        /// <summary>
        /// Gets the gate for command serialization.  This is an exclusive gate and must always be taken/acquired
        /// before obtaining the processor's internal lock.  This is only intended for commands or execution
        /// sequences that require non-concurrency when multiple commands are executed on the same module.  Ideally
        /// \each module will deal with command reentrancy properly but this can be used to make sure a
        /// command or several concurrent commands do not contend for resources.
        /// </summary>
        public object Gate {
            get { return _gate; }
        }

        /// <summary>
        /// Read only by the non-waiting lock overload, where it sets both flags passed to
        /// ProcessImmediateFailure. The diagnostic argument of the other overloads is separate from
        /// this property.
        /// </summary>
        public bool InDiagnosticMode { get; set; }

        public byte ModuleAddress { get; private set; }
        public string ModuleName { get; private set; }
        public IDeviceLogger Logger { get; private set; }

        #region Execute Wrappers

        /// <summary>
        /// Uses the transformer registered for the key, if one exists, and always runs in
        /// non-diagnostic mode without executing over a pending key.
        /// </summary>
        public IDeviceCommandResult ExecuteCommand(int commandkey, DeviceCommandCallback callback,
                                                   Func<CommandExecutionState> command) {
            if (_exceptionTransformers.ContainsKey(commandkey))
                return ExecuteCommand(commandkey, callback, command, _exceptionTransformers[commandkey]);

            return ExecuteCommand(commandkey, callback, command, false);
        }

        /// <summary>
        /// An explicit transformer wins over a registered one. executeEvenIfPending is passed as
        /// true, which is how the lock-based path issues its command after acquiring the key.
        /// </summary>
        public IDeviceCommandResult ForceExecuteCommand(int commandKey, Func<CommandExecutionState> command,
                                                        DeviceCommandCallback callback = null,
                                                        Func<Exception, Exception> transformer = null) {
            if (transformer == null && _exceptionTransformers.ContainsKey(commandKey))
                transformer = _exceptionTransformers[commandKey];

            return ExecuteCommand(commandKey, callback, command, false, transformer, true);
        }

        /// <summary>
        /// Same transformer lookup as the three-argument overload, but the caller chooses the
        /// diagnostic flag.
        /// </summary>
        public IDeviceCommandResult ExecuteCommand(int commandkey, DeviceCommandCallback callback,
                                                   Func<CommandExecutionState> command, bool diagnostic) {
            if (_exceptionTransformers.ContainsKey(commandkey))
                return ExecuteCommand(commandkey, callback, command, diagnostic, _exceptionTransformers[commandkey]);

            return ExecuteCommand(commandkey, callback, command, diagnostic, null);
        }

        public IDeviceCommandResult ExecuteCommand(int commandkey, DeviceCommandCallback callback,
                                                   Func<CommandExecutionState> command,
                                                   Func<Exception, Exception> exceptionTransformer) {
            return ExecuteCommand(commandkey, callback, command, false, exceptionTransformer);
        }

        /// <summary>
        /// Every simpler overload ends here. It sends the call to the processor, then only logs: a
        /// pending result means the key was already in flight, and a completed result has its
        /// timing logged when CAN logging is on.
        /// </summary>
        public IDeviceCommandResult ExecuteCommand(int commandkey, DeviceCommandCallback callback,
                                                   Func<CommandExecutionState> command, bool diagnostic,
                                                   Func<Exception, Exception> exceptionTransformer,
                                                   bool executeEvenIfPending = false) {
            var result = CommandProcessor.ExecuteCommand(command, commandkey, callback, diagnostic, exceptionTransformer,
                                                         executeEvenIfPending);

            // The method returns this cast value. A processor result of any other
            // IDeviceCommandResult type skips the logging branch and comes back as null.
            var deviceResult = result as DeviceCommandResult;
            if (deviceResult != null) {
                if (deviceResult.IsPending) {
                    // Looks up results already running under this key, only to report how long the
                    // earliest one has been pending. -1 ms is logged when none is found.
                    var sameResult = CommandProcessor.TryGetExistingResult(commandkey);
                    DeviceCommandResult firstBlockedResult = null;
                    if (sameResult != null)
                        firstBlockedResult = sameResult.FirstOrDefault();

                    Logger.WarnFormatted(
                        "{0} ({1:X2}) attempted to execute command key {2} but it was already pending for {3} ms.",
                        ModuleName, ModuleAddress, commandkey,
                        firstBlockedResult != null ? firstBlockedResult.Elapsed.TotalMilliseconds : -1);


                    if (firstBlockedResult != null) {
                        // Example: if the first blocked result has run for 31 s, the key is
                        // finalized with a DeviceCommandException. The new call still returns its
                        // own pending result. Only the first existing result's elapsed time is
                        // checked.
                        if (firstBlockedResult.Elapsed.TotalSeconds > 30) {
                            Logger.ErrorFormatted("The command key {0} has been pending too long and will be aborted",
                                                  commandkey);
                            CompleteCommand(commandkey,
                                            new DeviceCommandException(
                                                Resources.ModuleCommandExecutor_ExecuteCommand_The_command_was_pending_for_too_long_as_was_aborted));
                        }
                    }
                }
                else if (SerialCanPort.CANLoggingEnabled) {
                    Logger.DebugFormatted("{0} ({2:X2}) executed command key {1} in {3} ms.",
                                          ModuleName,
                                          commandkey, ModuleAddress, deviceResult.Elapsed.TotalMilliseconds);
                }
            }

            // Logged whatever the result type, so a failure reported synchronously by the
            // processor always leaves a warning naming the key and module.
            if (result.Exception != null) {
                Logger.WarnFormatted("Error occurred executing command key {0} on {1}: {2}", commandkey, ModuleName,
                                     result.Exception.Message);
            }

            return deviceResult;
        }

        #endregion

        #region CommandProcessor wrappers

        /// <summary>
        /// Virtual so subclasses can step in when a command is completed. Handlers and the watchdog
        /// end commands through these overloads.
        /// </summary>
        public virtual bool Finalize(int commandKey) {
            return CommandProcessor.CompleteCommand(commandKey);
        }

        public virtual bool Finalize(int commandKey, Exception error) {
            return CommandProcessor.CompleteCommand(commandKey, error);
        }

        /// <summary>
        /// A null result is ignored and returns false. A result with an Error completes the command
        /// as failed, otherwise as successful.
        /// </summary>
        public bool Finalize(ModuleCommandFinalizeResult result) {
            if (result == null)
                return false;
            return result.Error != null ? Finalize(result.Command, result.Error) : Finalize(result.Command);
        }

        /// <summary>
        /// Sends an error to the handlers registered for a reply id and warns when there is no list
        /// or when no handler claims the error.
        /// </summary>
        public void HandleError(short command, Exception error) {
            List<IModuleCommandReplyHandler> parsers;

            if (!_parsers.TryGetValue(command, out parsers)) {
                Logger.WarnFormatted("No handlers found to parse cmd {0:X2} on module {1:X2}", command, ModuleAddress);
            } else {
                // there's a quiet problem: only the first module in the list to successfully parse the reply will be notified of the error
                if (!parsers.Any(handler => handler.HandleError(error, this)))
                    Logger.WarnFormatted("No handlers handled the error {2} for cmd {0:X2} on module {1:X2}", command,
                                         ModuleAddress, error);
            }
        }

        /// <summary>
        /// Reports whether the processor currently knows the command key.
        /// </summary>
        public bool HasCommand(int command) {
            return CommandProcessor.HasKey(command);
        }

        /// <summary>
        /// Treats the reply as solicited.
        /// </summary>
        public bool Parse(short command, byte[] data) {
            return Parse(command, false, data);
        }

        /// <summary>
        /// Passes null raw CAN data, so key handlers reached through this overload receive null.
        /// Any exception is logged and then rethrown unchanged.
        /// </summary>
        public bool Parse(short command, bool unsolicited, byte[] data) {
            try {
                return Parse(command, unsolicited, data, null);
            }
            catch (Exception ex) {
                Logger.Error(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Processes and unsolicited reply for a given command.  Typically this will simply
        /// notify the device layer
        /// </summary>
        /// <param name="command"></param>
        /// <param name="unsolicited"></param>
        /// <param name="data"></param>
        /// <param name="rawData"></param>
        /// <returns></returns>
        public bool Parse(short command, bool unsolicited, byte[] data, CanData rawData) {
            // Flow: find the handler list, order it, give the reply to each handler until one
            // returns true, and on failure offer a not-parsed error to matching key handlers
            // before telling the processor. Returns true when a handler accepted the reply or an
            // error handler claimed it.
            List<IModuleCommandReplyHandler> parsers;

            if (!_parsers.TryGetValue(command, out parsers)) {
                // Replaces null with an empty array before logging, because BitConverter.ToString
                // throws on null.
                if (data == null) data = new byte[0];
                Logger.WarnFormatted("The command {0:X2} did not have a handler to parse data: {1}", command,
                                     BitConverter.ToString(data));
                return false;
            }

            // Handlers that do not implement IOrderedModuleCommandReplyHandler count as Order 1,
            // and lower values go first. Example: handlers with Order 2, none and 0 are tried as
            // 0, none, 2. List.Sort is not stable, so handlers with equal Order may change places.
            if (parsers.Count > 1)
                parsers.Sort((a, b) => {
                    var aOrdered = a as IOrderedModuleCommandReplyHandler;
                    var bOrdered = b as IOrderedModuleCommandReplyHandler;

                    var aOrder = 1;
                    var bOrder = 1;
                    if (aOrdered != null)
                        aOrder = aOrdered.Order;

                    if (bOrdered != null)
                        bOrder = bOrdered.Order;

                    return aOrder.CompareTo(bOrder);
                });
            var parsed = false;
            for (var i = 0; i < parsers.Count; i++) {
                var parser = parsers[i];
                // Key handlers get the raw CanData instead of the byte payload. Every other
                // handler gets the payload. The first handler that returns true ends the loop.
                var keyparser = parser as IModuleCommandKeyReplyHandler;
                if (keyparser != null) {
                    if (!keyparser.Parse(unsolicited, rawData, this))
                        continue;

                    parsed = true;
                    break;
                }

                if (!parser.Parse(unsolicited, data, this))
                    continue;

                parsed = true;
                break;
            }

            if (!parsed) {
                var dataString = data != null ? BitConverter.ToString(data) : string.Empty;

                Logger.ErrorFormatted("The command {0:X2} was not parsed with data {1}", command, dataString);

                if (parsers.Count > 0) {
                    // The name comes from the first handler after sorting, that is, the lowest
                    // Order. The message always reports it as handler 1 of the list's count.
                    var parserName = parsers.First().GetType().Name;

                    var notParsedError = new DeviceCommandException(
                        string.Format(
                            "Command id {0:X2} with data {1} failed although it was intented for a handler ({2} {3}/{4}). Total pending: {5}",
                            command, dataString, parserName, 1, parsers.Count, CommandProcessor.PendingHandlers));

                    Logger.Error(notParsedError);

                    // Fallback: every key handler, in every list, whose CommandIds contain this
                    // reply id is offered the not-parsed error. The first one that handles it
                    // makes Parse return true. A handler stored under several ids can be visited
                    // once per list that holds it.
                    foreach (var commandhandlers in _parsers.Values) {
                        foreach (var keyHandler in commandhandlers.OfType<IModuleCommandKeyReplyHandler>()) {
                            foreach (var id in keyHandler.CommandIds) {
                                if (id == command) {
                                    if (keyHandler.HandleError(notParsedError, this)) {
                                        Logger.WarnFormatted(
                                            "Found the intended command handler based on commandId lookup but processed command as an error. SOMETHING IS WRONG ON THE DEV SIDE");
                                        return true;
                                    }

                                    Logger.WarnFormatted("Handler {0}:{1} exists but failed to handle ID {2:X2}",
                                                         keyHandler, keyHandler.CommandKey, id);
                                }
                            }
                        }
                    }

                    // Reached only when no handler claimed the error. The last argument is true
                    // for solicited replies, and Parse then returns false.
                    CommandProcessor.NotifyCommandHandleFailure(command, parserName, !unsolicited);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Throws if the key already has a transformer, because Dictionary.Add rejects duplicates.
        /// </summary>
        public void RegisterExceptionTransform(int commandKey, Func<Exception, Exception> transformer) {
            _exceptionTransformers.Add(commandKey, transformer);
        }

        /// <summary>
        /// Registers the same instance under each id it lists. Parse can then pass raw CAN data to
        /// it for any of them, and the Parse fallback can find it by id.
        /// </summary>
        public void RegisterReplyHandler(IModuleCommandKeyReplyHandler handler) {
            foreach (var command in handler.CommandIds) {
                RegisterReplyHandler(command, handler);
            }
        }

        /// <summary>
        /// The byte is widened to short, so byte 0x1A and short 0x001A share one handler list.
        /// </summary>
        public void RegisterReplyHandler(byte command, IModuleCommandReplyHandler handler) {
            RegisterReplyHandler((short)command, handler);
        }

        /// <summary>
        /// Creates the list on first use, so every stored list starts with at least one handler.
        /// Adding the same handler twice for one id stores it twice.
        /// </summary>
        public void RegisterReplyHandler(short command, IModuleCommandReplyHandler handler) {
            if (handler == null)
                throw new ArgumentNullException("handler");

            if (!_parsers.ContainsKey(command))
                _parsers.Add(command, new List<IModuleCommandReplyHandler> { handler });
            else
                _parsers[command].Add(handler);
        }

        public void ResetCommand(int command) {
            CommandProcessor.ResetCommand(command);
        }

        public void ResetCommands() {
            CommandProcessor.Reset();
        }

        /// <summary>
        /// Returns the error unchanged when no transformer is registered for the key.
        /// </summary>
        public Exception TransformException(int command, Exception error) {
            if (_exceptionTransformers.ContainsKey(command))
                return _exceptionTransformers[command](error);

            return error;
        }

        public bool WasCommandExecutedInDiagnosticMode(int command) {
            return CommandProcessor.WasCommandExecutedInDiagnosticMode(command);
        }

        #endregion

        /// <summary>
        /// Used by the pending-too-long abort in ExecuteCommand. It goes through the virtual
        /// Finalize, so subclass overrides apply.
        /// </summary>
        protected internal void CompleteCommand(int command) {
            Finalize(command);
        }

        protected internal void CompleteCommand(int command, Exception exception) {
            Finalize(command, exception);
        }

        /// <summary>
        /// Executes a command and will automatically attempt to retry if the result isn't 
        /// a success.  It can automatically retry until the command key is free.
        /// </summary>
        /// <param name="callback"></param>
        /// <param name="commandKey"></param>
        /// <param name="command"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public IDeviceCommandResult ExecuteCommandWithWatchdog(int commandKey, DeviceCommandCallback callback,
                                                               Func<CommandExecutionState> command, int timeout) {
            // Uses the lock-aware path with autoRetry on. That path always returns the
            // DeviceCommandResult it created, so the cast holds. This same result is what the
            // watchdog checks and completes.
            var result =
                (DeviceCommandResult)ExecuteCommandWhenLockIsAvailable(callback, commandKey, command, true);
            // Declared before the callback so the lambda captures the variable. It is assigned
            // only after the Timer is built, which is why the finally checks for null before
            // disposing it.
            Timer watchdog = null;

            // Worst case with timeout 2000: the callback fires at 2000 ms, waits up to 2000 ms
            // more for a pending error decision, finalizes with a timeout exception, sleeps
            // another 2000 ms if a retry was started, and then force-completes the result if it is
            // still open. That is about 6000 ms after the start.
            var watchProcess = new TimerCallback(t => {
                // we're now on a second thread.
                try {
                    if (result.IsComplete) {
                        Logger.DebugFormatted("Command key {0} had completed when watchdog ticked", commandKey);
                        return;
                    }

                    // The wait handle is used only while the result is not disposed, so a disposed
                    // result goes straight on to the timeout.
                    if ((!result.IsDisposed) && result.ErrorDecisionPending) {
                        Logger.WarnFormatted("Awaiting error decision after command {0}:{1} failure: {2}", result.CommandKey,
                                             ((IDeviceCommandResult)result).GetHashCode(), result.Exception);
                        // This waits up to one more timeout for the consumer to decide what to do
                        // after an error. A retry or ignore decision made during the wait is
                        // therefore respected before the timeout is applied.
                        result.ErrorDecisionWaitHandle.WaitOne(timeout);
                    }


                    if (result.IsComplete) {
                        return;
                    }
                    DeviceCommandTimedOutException timeoutException =
                        new DeviceCommandTimedOutException(
                            string.Format(
                                Resources.
                                    ModuleCommandExecutor_ExecuteCommandWithWatchdog_Command_key__0__failed_to_execute,
                                commandKey));

                    Logger.WarnFormatted("Watchdog timeout on command key {0} after {1:N1} ms. Timeout: {2}", commandKey,
                                         result.Elapsed.TotalMilliseconds, timeout);

                    if (result.ErrorDecisionPending) {
                        Logger.WarnFormatted("Error decision may be pending for {0}", commandKey);
                    }
                    // Finalizing the key fails the command in flight, and the intermediate
                    // callback may then start a retry. The check that follows gives that retry one
                    // more full timeout.
                    Finalize(commandKey, timeoutException);
                    if (result.Retry || result.RetryResult != null) {
                        Logger.Debug("Awaiting another timeout after retry");
                        Thread.Sleep(timeout); //when retrying, wait again.
                    }

                    // If the command is still not complete, the result is marked as ignored,
                    // completed with the timeout exception and the key is reset, so later commands
                    // on this key are not blocked.
                    if (!result.IsComplete) {
                        Logger.WarnFormatted("Completed command key {0}:{1} after timeout", commandKey,
                                             ((IDeviceCommandResult)result).GetHashCode());
                        result.DecideToIgnore();
                        result.Complete(timeoutException, false);
                        CommandProcessor.ResetCommand(commandKey);
                    }

                } finally {
                    if(watchdog != null)
                        watchdog.Dispose(); //make sure we free the timer.
                }
            });

            // A period of -1 makes the timer fire once. The state argument is not read by the
            // callback, which uses the captured result.
            watchdog = new Timer(watchProcess, result, timeout, -1);

            return result;
        }

        /// <summary>
        /// Routing: with awaitLock, the call waits for the key. Without it, autoRetry is rejected
        /// with NotSupportedException, and exclusive keys use the lock-or-fail overload. Otherwise
        /// the call goes to the plain ExecuteCommand.
        /// </summary>
        public IDeviceCommandResult ExecuteCommand(DeviceCommandCallback callback, int targetKey,
                                                   Func<CommandExecutionState> command, bool awaitLock, bool autoRetry, params int[] exclusiveKeys) {
            if (awaitLock) {
                return ExecuteCommandWhenLockIsAvailable(callback, targetKey, command, autoRetry, null, exclusiveKeys);
            } else {
                if (autoRetry) throw new NotSupportedException();

                if (exclusiveKeys != null && exclusiveKeys.Length > 0)
                    return ExecuteCommand(callback, targetKey, command, null, exclusiveKeys);
                else
                    return ExecuteCommand(targetKey, callback, command);
            }
        }

        /// <summary>
        /// Convenience overload with autoRetry on by default and no explicit transformer.
        /// </summary>
        public IDeviceCommandResult ExecuteCommandWhenLockIsAvailable(DeviceCommandCallback callback, int targetKey,
                                                                      Func<CommandExecutionState> command, bool autoRetry = true, params int[] exclusiveKeys) {
            return ExecuteCommandWhenLockIsAvailable(callback, targetKey, command, autoRetry, null, exclusiveKeys);
        }

        /// <summary>
        /// Executes a command and will automatically attempt to retry if the result isn't 
        /// a success.  It can automatically retry until the command key is free.
        /// </summary>
        /// <param name="targetKey">The key of the command to be executed.</param>
        /// <param name="callback">The callback to execute when the command completes.</param>
        /// <param name="command">The command to be asynchronously executed.</param>
        /// <param name="autoRetry">If true and the command executor is executing another command using the same key
        /// or the consumer issued a retry for the result provided in the callback, the next command(s) will wait
        /// for slightly past its completion or the previous command's retry result's completion.</param>
        /// <param name="exceptionTransformer">A hook to transform an exception into another type.</param>
        /// <param name="exclusiveKeys">The keys (in addition to targetKey) that must be free</param>
        /// <returns></returns>
        public IDeviceCommandResult ExecuteCommandWhenLockIsAvailable(DeviceCommandCallback callback, int targetKey,
                                                                      Func<CommandExecutionState> command,
                                                                      bool autoRetry, Func<Exception, Exception> exceptionTransformer,
                                                                      params int[] exclusiveKeys) {
            return
                ExecuteCommandWhenLockIsAvailable(null, null, targetKey, callback, command, autoRetry, exceptionTransformer,
                                                  exclusiveKeys);
        }

        /// <summary>
        /// Recursive core. finalResult and finalCallback are created on the first call and passed
        /// to every re-entry and retry, so the caller keeps one result and receives one final
        /// callback across all attempts.
        /// </summary>
        private IDeviceCommandResult ExecuteCommandWhenLockIsAvailable(DeviceCommandResult finalResult,
                                                                       DeviceCommandCallback finalCallback, int targetKey, DeviceCommandCallback callback,
                                                                       Func<CommandExecutionState> command, bool autoRetry, Func<Exception, Exception> exceptionTransformer,
                            params int[] exclusiveKeys) {

            if (finalResult == null) //on the first iteration
                finalResult = new DeviceCommandResult(targetKey);
            if (finalCallback == null)
                finalCallback = callback;
            // Each attempt is issued without a caller callback. Only finalCallback reaches the
            // caller, and only when the final outcome is decided.
            callback = null; //block all intermediate results from spreading to other parts of the process.

            int existingLockKey;
            // When the key or one of the exclusive keys is held, the result is marked pending and
            // a callback is queued on targetKey. When it runs, it waits up to 5000 ms for an error
            // decision on the blocking result if one is pending, then re-enters with the same
            // finalResult.
            if (!CommandProcessor.TryLockKey(targetKey, out existingLockKey, exclusiveKeys)) {
                finalResult.IsPending = true;
                Logger.WarnFormatted(
                    "A lock ({0}) is currently preventing command key {1} from sending.  Lock release will be awaited before executing command.",
                    existingLockKey, targetKey);

                finalResult.ErrorDecisionPending = true;
                CommandProcessor.RegisterCallback(targetKey, (internalResult) => {
                    //wait on decision handler
                    bool result = true;
                    if (internalResult.HasErrorDecision || internalResult.ErrorDecisionPending) {
                        if (!internalResult.IsDisposed) {
                            result = internalResult.ErrorDecisionWaitHandle.WaitOne(5000);
                        }
                    }

                    Logger.DebugFormatted("Pending lock released for command key {0} with wait result: {1} and command result {2}", targetKey, result, internalResult.CompletedSuccessfully);
                    ExecuteCommandWhenLockIsAvailable(finalResult, finalCallback, targetKey, callback, command, autoRetry, exceptionTransformer, exclusiveKeys);
                });

                return finalResult;
            }

            // The key is now locked by this call. ForceExecuteCommand issues the command even
            // though the key is in use, and ties finalResult to the issued result.
            finalResult.IsPending = false;

            var issuedResult = ForceExecuteCommand(targetKey, command, null, exceptionTransformer) as DeviceCommandResult;
            if(issuedResult != null)
                issuedResult.AddAssociatedResult(finalResult);

            DeviceCommandCallback intermediateCallback = (intermediateResult) => {
                // Waits up to 5000 ms on the attempt's result. A satisfied wait with success
                // completes finalResult, and finalCallback receives finalResult.
                var sleepResult = CommandHandler.WaitOnResult(intermediateResult, true, 5000); //this stalls the main thread's callback execution

                if (sleepResult == CommandHandlerWaitResult.SatisfiedOnCondition && intermediateResult.CompletedSuccessfully) {
                    finalResult.Complete(false);
                    if (finalCallback != null)
                        finalCallback(finalResult);
                    return;
                }

                Logger.DebugFormatted("Intermediate result failed for command key {0} - {1}", targetKey,
                                      intermediateResult.Exception);

                // With autoRetry, an aborted wait or a result flagged Retry starts exactly one new
                // attempt, guarded by ErrorDecisionHandled. The method then returns without
                // completing finalResult, which the retry will complete. The finally clears
                // ErrorDecisionPending on every exit from this block.
                if (autoRetry) {
                    finalResult.ErrorDecisionPending = true;
                    try {
                        //The last sleep may have failed because the watchdog freed up the waiting handle.
                        if (sleepResult == CommandHandlerWaitResult.Aborted || intermediateResult.Retry) {
                            if (!intermediateResult.ErrorDecisionHandled) {
                                Logger.WarnFormatted("Automatically retrying command key {0} after user inidicated retry after error: {1}",
                                                  targetKey, intermediateResult.Exception);
                                intermediateResult.ErrorDecisionHandled = true;
                                intermediateResult.RetryResult = ExecuteCommandWhenLockIsAvailable(finalResult,
                                                                                                   finalCallback, targetKey, callback, command, true, exceptionTransformer, exclusiveKeys);
                                finalResult.RetryResult = intermediateResult.RetryResult;
                                return;
                            }
                            Logger.WarnFormatted("Retry was already handled for command key {0}", targetKey);
                            return;
                        }

                    } finally {
                        finalResult.ErrorDecisionPending = false;
                    }

                    // Reached only when the failure is neither aborted nor flagged for retry, so
                    // the error is accepted and completed below.
                    finalResult.DecideToIgnore();
                }

                // A missing exception with an unsuccessful result still completes finalResult as
                // failed. On this path finalCallback receives the attempt's result, not
                // finalResult.
                if (intermediateResult.Exception != null || !intermediateResult.CompletedSuccessfully) {
                    Logger.WarnFormatted("Intermediate exception '{0}' was signaled on final result {1} for command key {2}", intermediateResult.Exception?.Message, ((IDeviceCommandResult)finalResult).GetHashCode(), finalResult.CommandKey);
                    finalResult.Complete(intermediateResult.Exception, intermediateResult.CompletedSynchronously);
                }
                else
                    finalResult.Complete(intermediateResult.CompletedSynchronously);

                if (finalCallback != null)
                    finalCallback(intermediateResult);
            };

            // Registered after the command has been issued, on the same key.
            CommandProcessor.RegisterCallback(targetKey, intermediateCallback);
            return finalResult;
        }

        public IDeviceCommandResult ExecuteCommand(DeviceCommandCallback callback, int targetKey,
                                                   Func<CommandExecutionState> command,
                                                   Func<Exception, Exception> exceptionTransformer = null,
                                                   params int[] exclusiveKeys) {
            // Does not wait. If the key or an exclusive key is held, a new result is failed at
            // once with a DeviceCommandException, transformed if a transformer was given. Both
            // flags passed to the processor are the inverse of InDiagnosticMode.
            Exception lockException = null;
            DeviceCommandResult result = null;
            int existingLockKey;
            if (!CommandProcessor.TryLockKey(targetKey, out existingLockKey, exclusiveKeys)) {
                lockException = new DeviceCommandException(string.Format("Command key {0} is already locked by {1}",
                                                                         targetKey, existingLockKey));
                result = new DeviceCommandResult(targetKey);
            }
            if (lockException != null) {
                if (exceptionTransformer != null) {
                    lockException = exceptionTransformer(lockException);
                }
                CommandProcessor.ProcessImmediateFailure(targetKey, result, callback, lockException,
                                                         !InDiagnosticMode, !InDiagnosticMode);
                return result;
            }
            else {
                // On the lock-acquired path the exceptionTransformer argument is not forwarded.
                // The command uses whatever transformer is registered for the key.
                return ExecuteCommand(targetKey, callback, command);
            }
        }

        /// <summary>
        /// Given a sequence of commands, executes the commands in order.  Each command 
        /// is executed after the previous command has completed successfully.
        /// </summary>
        /// <param name="callback">A callback that will be invoked when the sequence completes or fails.</param>
        /// <param name="commands"></param>
        /// <returns></returns>
        public IDeviceCommandResult ExecuteSequentialCommands(DeviceCommandCallback callback, int key,
                                                              params Func<CommandExecutionState>[] commands) {
            // Throws ArgumentException on an empty array. A null array makes Any throw
            // ArgumentNullException.
            if (!commands.Any())
                throw new ArgumentException("ExecuteSequentialCommands requires at least one command.");

            // The queue is shared by the first dequeue and by callbackProc, which takes one
            // command per successful step.
            var commandQueue = new Queue<Func<CommandExecutionState>>(commands);

            var finalResult = new DeviceCommandResult(key);


            //pass null for callback because we need to process it for sequence completion
            IDeviceCommandResult firstResult = null;

            // Example with commands A, B, C: A is issued here with no caller callback. When A
            // succeeds, callbackProc dequeues B and passes itself as B's final callback, and again
            // for C. When C succeeds the queue is empty, so the user callback runs and finalResult
            // completes.
            firstResult = ExecuteCommandWhenLockIsAvailable(null, key, commandQueue.Dequeue(), true);

            DeviceCommandCallback callbackProc = null;

            callbackProc = (c) => {
                // On any step exception, the user callback runs first and finalResult completes
                // with that exception. Commands left in the queue are not run.
                if (c.Exception != null) {
                    //process exception
                    if (callback != null)
                        callback(c);

                    finalResult.Complete(c.Exception, c.CompletedSynchronously);
                } else {
                    //run next command
                    if (commandQueue.Any()) {
                        ExecuteCommandWhenLockIsAvailable(callbackProc, key, commandQueue.Dequeue(), true);
                    } else {
                        if (callback != null)
                            callback(c);

                        if (c.CompletedSuccessfully)
                            finalResult.Complete(c.CompletedSynchronously);
                        else
                            finalResult.Complete(c.Exception, c.CompletedSynchronously);
                    }
                }
            };

            // If the first step finished synchronously, callbackProc is run directly with its
            // result, so the remaining commands still run.
            if (!firstResult.IsComplete)
                CommandProcessor.RegisterCallback(key, callbackProc);
            else callbackProc(firstResult);

            return finalResult;
        }

        /// <summary>
        /// Returns the first handler of type T in dictionary enumeration order, which is not a
        /// documented order, or default(T) (null for reference types) when none is registered.
        /// </summary>
        public T GetCommandHandler<T>() where T : IModuleCommandReplyHandler {
            foreach (var handlers in _parsers) {
                foreach (var handler in handlers.Value.OfType<T>()) {
                    return handler;
                }
            }

            return default(T);
        }

        /// <summary>
        /// Raised with this executor as sender, so subscribers can tell which module's command
        /// failed.
        /// </summary>
        protected virtual void OnPreviewCommandFail(CommandFailedEventArgs<int> e) {
            if (PreviewCommandFail != null)
                PreviewCommandFail(this, e);
        }
    }
}
