using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace ELBELIA.Devices
{
    /// <summary>
    /// A command result that completes once: with success or with an exception. Decisions taken on
    /// it after an error are passed on to its associated results.
    /// </summary>
    public class DeviceCommandResult : IDeviceCommandResult
    {
        private readonly object _gate = new object();
        private readonly ManualResetEvent _commandWaitHandle = new ManualResetEvent(false);
        private readonly ManualResetEvent _errorDecisionWaitHandle = new ManualResetEvent(true);
        private readonly List<DeviceCommandResult> _associatedResults = new List<DeviceCommandResult>();
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private bool _errorDecisionPending;

        public DeviceCommandResult()
            : this(0)
        {
        }

        public DeviceCommandResult(int commandKey)
        {
            CommandKey = commandKey;
        }

        /// <summary>
        /// Returns a result that has already completed successfully.
        /// </summary>
        public static IDeviceCommandResult Completed()
        {
            var result = new DeviceCommandResult();
            result.Complete(true);
            return result;
        }

        /// <summary>
        /// Returns a result that has already failed with the exception.
        /// </summary>
        public static IDeviceCommandResult Failed(Exception exception)
        {
            var result = new DeviceCommandResult();
            result.Complete(exception, true);
            return result;
        }

        public int CommandKey { get; set; }

        public WaitHandle CommandWaitHandle => _commandWaitHandle;

        public WaitHandle ErrorDecisionWaitHandle => _errorDecisionWaitHandle;

        public Exception Exception { get; private set; }

        public bool IsComplete { get; private set; }

        public bool CompletedSuccessfully => IsComplete && Exception == null;

        public bool CompletedSynchronously { get; private set; }

        public bool IsPending { get; set; }

        public TimeSpan Elapsed => _stopwatch.Elapsed;

        public TimeSpan? CompletionTime => IsComplete ? _stopwatch.Elapsed : (TimeSpan?)null;

        public bool IsDisposed { get; private set; }

        public bool Disposed => IsDisposed;

        public bool Abort { get; private set; }

        public bool Retry { get; private set; }

        public bool Ignore { get; private set; }

        public bool HasErrorDecision => Abort || Retry || Ignore;

        public bool ErrorDecisionPending
        {
            get => _errorDecisionPending;
            set
            {
                _errorDecisionPending = value;
                if (value)
                    Signal(_errorDecisionWaitHandle, false);
                else
                    Signal(_errorDecisionWaitHandle, true);
            }
        }

        public bool ErrorDecisionHandled { get; set; }

        public IDeviceCommandResult RetryResult { get; set; }

        /// <summary>
        /// Completes the result successfully. A result completes only once; later calls are
        /// ignored and return false.
        /// </summary>
        public bool Complete(bool completedSynchronously = false)
        {
            return Complete(null, completedSynchronously);
        }

        public bool Complete(Exception exception, bool completedSynchronously = false)
        {
            lock (_gate)
            {
                if (IsComplete)
                    return false;

                Exception = exception;
                CompletedSynchronously = completedSynchronously;
                IsComplete = true;
                IsPending = false;
                _stopwatch.Stop();
            }

            Signal(_commandWaitHandle, true);
            return true;
        }

        /// <summary>
        /// Associates another result with this one: error decisions taken on this result are
        /// taken on the associated result as well.
        /// </summary>
        public void AddAssociatedResult(DeviceCommandResult result)
        {
            if (result == null || result == this)
                return;

            lock (_gate)
                _associatedResults.Add(result);
        }

        public void DecideToAbort()
        {
            Decide(r => r.Abort = true);
        }

        public void DecideToRetry()
        {
            Decide(r => r.Retry = true);
        }

        public void DecideToIgnore()
        {
            Decide(r => r.Ignore = true);
        }

        private void Decide(Action<DeviceCommandResult> decision)
        {
            decision(this);
            ErrorDecisionPending = false;

            DeviceCommandResult[] associated;
            lock (_gate)
                associated = _associatedResults.ToArray();

            foreach (var result in associated)
            {
                if (!result.HasErrorDecision)
                    result.Decide(decision);
            }
        }

        private static void Signal(EventWaitHandle handle, bool set)
        {
            // Callers may dispose a handle they took from the result (using blocks); signalling a
            // disposed handle has nobody left to wake.
            try
            {
                if (set)
                    handle.Set();
                else
                    handle.Reset();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public void Dispose()
        {
            if (IsDisposed)
                return;

            IsDisposed = true;
            _commandWaitHandle.Dispose();
            _errorDecisionWaitHandle.Dispose();
        }

        public override string ToString()
        {
            return $"Command key {CommandKey}: {(IsComplete ? (Exception == null ? "completed" : "failed: " + Exception.Message) : "waiting")}";
        }
    }
}
