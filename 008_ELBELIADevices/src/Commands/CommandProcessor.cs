using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ELBELIA.Devices.Commands
{
    /// <summary>
    /// Runs commands keyed by int. A command is sent by its execution function and stays pending
    /// until its reply completes the key (CompleteCommand); every result issued for a pending key
    /// completes with it. Keys can exclude each other (lock exclusions), and callbacks can wait on
    /// a key's next completion.
    /// </summary>
    public class CommandProcessor
    {
        private readonly object _gate = new object();
        private readonly IDeviceLogger _logger;
        private readonly Dictionary<int, List<DeviceCommandResult>> _pending = new Dictionary<int, List<DeviceCommandResult>>();
        private readonly Dictionary<int, List<Tuple<DeviceCommandCallback, IDeviceCommandResult>>> _callbacks = new Dictionary<int, List<Tuple<DeviceCommandCallback, IDeviceCommandResult>>>();
        private readonly Dictionary<int, Func<Exception, Exception>> _transformers = new Dictionary<int, Func<Exception, Exception>>();
        private readonly Dictionary<int, HashSet<int>> _lockExclusions = new Dictionary<int, HashSet<int>>();
        private readonly Dictionary<int, int> _blockedBy = new Dictionary<int, int>();
        private readonly Dictionary<int, IDeviceCommandResult> _unobserved = new Dictionary<int, IDeviceCommandResult>();
        private readonly HashSet<DeviceCommandResult> _registeredResults = new HashSet<DeviceCommandResult>();
        private readonly HashSet<int> _diagnosticKeys = new HashSet<int>();
        private readonly Dictionary<int, object> _expiringLocks = new Dictionary<int, object>();

        public CommandProcessor(IDeviceLogger logger)
        {
            _logger = logger;
        }

        public event EventHandler<CompletedCommandEventArgs<int>> CommandCompleted;

        public event EventHandler<CommandEventArgs<int>> CommandExecuted;

        public event EventHandler<CommandFailedEventArgs<int>> CommandFailed;

        /// <summary>
        /// The number of results waiting for their command to complete.
        /// </summary>
        public int PendingHandlers
        {
            get
            {
                lock (_gate)
                    return _pending.Values.Sum(l => l.Count);
            }
        }

        /// <summary>
        /// Runs a command that completes on its own (no reply awaited) and returns its error, or
        /// null when it was sent. With failOnPending, a command that is still pending is an error.
        /// </summary>
        public static Exception Execute(Func<CommandExecutionState> command, bool failOnPending = false)
        {
            CommandExecutionState state;
            try
            {
                state = command();
            }
            catch (Exception ex)
            {
                return ex;
            }

            if (state == null)
                return null;

            if (state.Exception != null)
                return state.Exception;

            if (failOnPending && state.Result == CommandExecutionResult.Pending)
                return new DeviceCommandException("The command is already pending.");

            return null;
        }

        /// <summary>
        /// Executes a command under its key. While the key is pending the command is not run
        /// again (unless executeEvenIfPending): the returned result is marked pending and
        /// completes with the running command.
        /// </summary>
        public IDeviceCommandResult ExecuteCommand(Func<CommandExecutionState> command, int key,
            DeviceCommandCallback callback = null, bool diagnostic = false,
            Func<Exception, Exception> exceptionTransformer = null, bool executeEvenIfPending = false)
        {
            var result = new DeviceCommandResult(key);
            bool alreadyPending;

            lock (_gate)
            {
                _unobserved.Remove(key);
                alreadyPending = _pending.TryGetValue(key, out var results) && results.Count > 0;
                if (!_pending.ContainsKey(key))
                    _pending[key] = new List<DeviceCommandResult>();
                _pending[key].Add(result);

                if (callback != null)
                    AddCallback(key, callback, result);

                if (exceptionTransformer != null)
                    _transformers[key] = exceptionTransformer;

                if (diagnostic)
                    _diagnosticKeys.Add(key);
                else
                    _diagnosticKeys.Remove(key);

                if (alreadyPending && !executeEvenIfPending)
                {
                    result.IsPending = true;
                    return result;
                }
            }

            CommandExecutionState state;
            try
            {
                state = command();
            }
            catch (Exception ex)
            {
                state = new CommandExecutionState(ex);
            }

            RaiseCommandExecuted(new CommandEventArgs<int>(key));

            if (state != null && state.Exception != null)
            {
                _logger?.WarnFormatted("Command key {0} failed to execute: {1}", key, state.Exception.Message);
                CompleteCommand(key, state.Exception, true);
            }

            return result;
        }

        /// <summary>
        /// Completes every result pending under the key successfully.
        /// </summary>
        public bool CompleteCommand(int key)
        {
            return CompleteCommand(key, null, false);
        }

        /// <summary>
        /// Completes every result pending under the key with the exception (transformed by the
        /// key's transformer), or successfully when it is null.
        /// </summary>
        public bool CompleteCommand(int key, Exception exception)
        {
            return CompleteCommand(key, exception, false);
        }

        /// <summary>
        /// Completes every result pending under the key successfully, marked as completed
        /// synchronously when asked.
        /// </summary>
        public bool CompleteCommand(int key, bool completedSynchronously)
        {
            return CompleteCommand(key, null, completedSynchronously);
        }

        private bool CompleteCommand(int key, Exception exception, bool completedSynchronously)
        {
            List<DeviceCommandResult> results;
            List<Tuple<DeviceCommandCallback, IDeviceCommandResult>> callbacks;

            lock (_gate)
            {
                if (!_pending.TryGetValue(key, out results))
                    return false;

                _pending.Remove(key);
                _blockedBy.Remove(key);

                if (_transformers.TryGetValue(key, out var transformer))
                {
                    _transformers.Remove(key);
                    if (exception != null && transformer != null)
                        exception = transformer(exception) ?? exception;
                }

                if (_callbacks.TryGetValue(key, out callbacks))
                    _callbacks.Remove(key);

                // A completion nobody waits on by callback is kept, so that a callback
                // registered right after (the reply came before it) is still called.
                var observed = callbacks != null || results.Any(r => _registeredResults.Contains(r));
                foreach (var result in results)
                    _registeredResults.Remove(result);
                if (!observed && results.Count > 0)
                    _unobserved[key] = results[results.Count - 1];
                else
                    _unobserved.Remove(key);
            }

            CommandFailedEventArgs<int> failure = null;
            if (exception != null)
            {
                // A failure waits for the error decision its handlers take.
                foreach (var result in results)
                    result.ErrorDecisionPending = true;
                failure = new CommandFailedEventArgs<int>(key, exception, results.Cast<IDeviceCommandResult>().ToList());
                failure.CanAbort = failure.CanRetry = !WasCommandExecutedInDiagnosticMode(key);
            }

            // CommandCompleted is raised before the results complete, so what its handlers keep (a
            // calibrator's current step) is current when a waiter moves on; a failure's waiters
            // wait for its decision, taken after CommandFailed.
            if (failure == null)
                RaiseCommandCompleted(new CompletedCommandEventArgs<int>(key, results.Cast<IDeviceCommandResult>().ToList()));

            foreach (var result in results)
                result.Complete(exception, completedSynchronously);

            if (failure != null)
                RaiseCommandFailedAndDecide(failure);

            var last = results.LastOrDefault();
            if (callbacks != null)
            {
                // Each callback gets the result it was registered with.
                foreach (var callback in callbacks)
                    InvokeCallback(callback.Item1, callback.Item2 ?? last, key);
            }

            return true;
        }

        /// <summary>
        /// Fails a command that was refused before it was sent: completes the result, raises
        /// CommandFailed (offering retry and abort as asked) and calls the callback.
        /// </summary>
        public void ProcessImmediateFailure(int key, DeviceCommandResult result, DeviceCommandCallback callback,
            Exception exception, bool canRetry, bool canAbort)
        {
            if (result == null)
                result = new DeviceCommandResult(key);

            _logger?.WarnFormatted("Command key {0} failed before it was sent: {1}", key, exception?.Message);

            result.ErrorDecisionPending = true;
            result.Complete(exception, true);
            RaiseCommandFailedAndDecide(new CommandFailedEventArgs<int>(key, exception, new List<IDeviceCommandResult> { result })
            {
                CanRetry = canRetry,
                CanAbort = canAbort
            });

            if (callback != null)
                InvokeCallback(callback, result, key);
        }

        /// <summary>
        /// Registers keys that must be free before the key may run (a key may exclude itself).
        /// </summary>
        public void RegisterLockExclusion(int key, params int[] exclusiveKeys)
        {
            lock (_gate)
            {
                if (!_lockExclusions.TryGetValue(key, out var keys))
                    _lockExclusions[key] = keys = new HashSet<int>();

                foreach (var exclusiveKey in exclusiveKeys ?? new int[0])
                    keys.Add(exclusiveKey);
            }
        }

        /// <summary>
        /// True when neither the key nor any exclusive key (given or registered) is pending;
        /// otherwise existingLockKey names the pending key that blocks it.
        /// </summary>
        public bool TryLockKey(int key, out int existingLockKey, params int[] exclusiveKeys)
        {
            lock (_gate)
            {
                var keys = new List<int> { key };
                if (exclusiveKeys != null)
                    keys.AddRange(exclusiveKeys);
                if (_lockExclusions.TryGetValue(key, out var registered))
                    keys.AddRange(registered);

                foreach (var candidate in keys)
                {
                    if (IsPendingKey(candidate))
                    {
                        existingLockKey = candidate;
                        _blockedBy[key] = candidate;
                        return false;
                    }
                }

                _blockedBy.Remove(key);
                existingLockKey = key;
                return true;
            }
        }

        /// <summary>
        /// As TryLockKey; with expire, a command of the key still pending timeout ms after the
        /// lock is taken fails as timed out, which frees the lock (unless the key was locked again).
        /// </summary>
        public bool TryLockKey(int key, out int existingLockKey, bool expire, int timeout, params int[] exclusiveKeys)
        {
            if (!TryLockKey(key, out existingLockKey, exclusiveKeys))
                return false;
            if (!expire)
                return true;

            var token = new object();
            lock (_gate)
                _expiringLocks[key] = token;
            Task.Delay(timeout).ContinueWith(t =>
            {
                lock (_gate)
                {
                    if (!_expiringLocks.TryGetValue(key, out var current) || current != token)
                        return;
                    _expiringLocks.Remove(key);
                }
                CompleteCommand(key, new DeviceCommandTimedOutException($"The lock of command key {key} expired after {timeout} ms."), false);
            }, TaskScheduler.Default);
            return true;
        }

        /// <summary>
        /// Adds a pending result to the key, completed (and the callback called) when the key
        /// completes; the key counts as locked until then. A key whose lock was last refused by
        /// another pending key waits on that key instead, and a key whose command completed
        /// with nobody called back is answered at once with that result.
        /// </summary>
        public IDeviceCommandResult RegisterCallback(int key, DeviceCommandCallback callback)
        {
            IDeviceCommandResult completed;
            lock (_gate)
            {
                if (!IsPendingKey(key) && _blockedBy.TryGetValue(key, out var blocker) && IsPendingKey(blocker))
                {
                    if (callback != null)
                        AddCallback(blocker, callback, null);
                    return _pending[blocker].Last();
                }

                if (IsPendingKey(key) || !_unobserved.TryGetValue(key, out completed))
                {
                    var result = new DeviceCommandResult(key) { IsPending = true };
                    if (!_pending.ContainsKey(key))
                        _pending[key] = new List<DeviceCommandResult>();
                    _pending[key].Add(result);
                    _registeredResults.Add(result);
                    if (callback != null)
                        AddCallback(key, callback, result);
                    return result;
                }

                _unobserved.Remove(key);
            }

            if (callback != null)
                Task.Run(() => InvokeCallback(callback, completed, key));
            return completed;
        }

        public bool HasKey(int key)
        {
            lock (_gate)
                return IsPendingKey(key);
        }

        public IEnumerable<DeviceCommandResult> TryGetExistingResult(int key)
        {
            lock (_gate)
                return _pending.TryGetValue(key, out var results) ? results.ToList() : null;
        }

        public bool WasCommandExecutedInDiagnosticMode(int key)
        {
            lock (_gate)
                return _diagnosticKeys.Contains(key);
        }

        public void NotifyCommandHandleFailure(short commandId, string handlerName, bool expected)
        {
            if (expected)
                _logger?.ErrorFormatted("The reply {0:X2} expected by a pending command was not handled by {1}", commandId, handlerName);
            else
                _logger?.WarnFormatted("The unsolicited reply {0:X2} was not handled by {1}", commandId, handlerName);
        }

        /// <summary>
        /// Fails the pending command of the key and forgets it.
        /// </summary>
        public void ResetCommand(int key)
        {
            CompleteCommand(key, new DeviceCommandException($"Command key {key} was reset."), false);
        }

        /// <summary>
        /// Fails every pending command.
        /// </summary>
        public void Reset()
        {
            int[] keys;
            lock (_gate)
                keys = _pending.Keys.ToArray();

            foreach (var key in keys)
                ResetCommand(key);
        }

        private bool IsPendingKey(int key)
        {
            return _pending.TryGetValue(key, out var results) && results.Count > 0;
        }

        private void AddCallback(int key, DeviceCommandCallback callback, IDeviceCommandResult result)
        {
            if (!_callbacks.TryGetValue(key, out var callbacks))
                _callbacks[key] = callbacks = new List<Tuple<DeviceCommandCallback, IDeviceCommandResult>>();
            callbacks.Add(Tuple.Create(callback, result));
        }

        private void InvokeCallback(DeviceCommandCallback callback, IDeviceCommandResult result, int key)
        {
            try
            {
                callback(result);
            }
            catch (Exception ex)
            {
                _logger?.Error($"The callback of command key {key} failed: {ex.Message}", ex);
            }
        }

        protected virtual void RaiseCommandCompleted(CompletedCommandEventArgs<int> e)
        {
            CommandCompleted?.Invoke(this, e);
        }

        protected virtual void RaiseCommandExecuted(CommandEventArgs<int> e)
        {
            CommandExecuted?.Invoke(this, e);
        }

        protected virtual void RaiseCommandFailed(CommandFailedEventArgs<int> e)
        {
            CommandFailed?.Invoke(this, e);
        }

        /// <summary>
        /// Raises CommandFailed, then takes the handlers' decision (once their handling tasks
        /// are done) on the failed results; without a decision nothing is awaited any more.
        /// </summary>
        private void RaiseCommandFailedAndDecide(CommandFailedEventArgs<int> e)
        {
            try
            {
                RaiseCommandFailed(e);
            }
            finally
            {
                var handled = e.WhenHandled();
                if (handled.IsCompleted)
                    ApplyDecision(e);
                else
                    handled.ContinueWith(t => ApplyDecision(e), TaskScheduler.Default);
            }
        }

        private static void ApplyDecision(CommandFailedEventArgs<int> e)
        {
            foreach (var result in e.Results)
            {
                if (result.IsDisposed || result.HasErrorDecision)
                    continue;

                if (e.Retry)
                    result.DecideToRetry();
                else if (e.Abort)
                    result.DecideToAbort();
                else if (e.Ignore)
                    result.DecideToIgnore();
                else
                    result.ErrorDecisionPending = false;
            }
        }
    }
}
