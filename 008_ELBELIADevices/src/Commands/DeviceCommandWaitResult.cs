/*
 * Wraps a command result together with the outcome of one wait on it, so a single returned value
 * both acts as the result and converts to CommandHandlerWaitResult. Every interface member
 * forwards to the wrapped result; only WaitResult and the conversion belong to the wrapper.
 */
using System;
using System.Threading;
using ELBELIA.Devices.Commands;

namespace ELBELIA.Devices
{
    /// <summary>
    /// A command result after a wait on it: it stands for the result and converts to the wait's
    /// outcome (CommandHandlerWaitResult).
    /// </summary>
    public class DeviceCommandWaitResult : IDeviceCommandResult
    {
        /// <summary>
        /// The wait outcome is fixed here, while the forwarding members show the wrapped result's
        /// live state, so WaitResult can say Timeout after the result has since completed.
        /// </summary>
        public DeviceCommandWaitResult(IDeviceCommandResult result, CommandHandlerWaitResult waitResult)
        {
            Result = result;
            WaitResult = waitResult;
        }

        public IDeviceCommandResult Result { get; }

        public CommandHandlerWaitResult WaitResult { get; }

        /// <summary>
        /// Lets the value returned by Wait be assigned or passed wherever a
        /// CommandHandlerWaitResult is expected, without reading WaitResult.
        /// </summary>
        public static implicit operator CommandHandlerWaitResult(DeviceCommandWaitResult result) => result.WaitResult;

        public int CommandKey => Result.CommandKey;
        public WaitHandle CommandWaitHandle => Result.CommandWaitHandle;
        public WaitHandle ErrorDecisionWaitHandle => Result.ErrorDecisionWaitHandle;
        public Exception Exception => Result.Exception;
        public bool IsComplete => Result.IsComplete;
        public bool CompletedSuccessfully => Result.CompletedSuccessfully;
        public bool CompletedSynchronously => Result.CompletedSynchronously;
        public bool IsPending => Result.IsPending;
        public TimeSpan Elapsed => Result.Elapsed;
        public TimeSpan? CompletionTime => Result.CompletionTime;
        public bool IsDisposed => Result.IsDisposed;
        public bool Abort => Result.Abort;
        public bool Retry => Result.Retry;
        public bool Ignore => Result.Ignore;
        public bool HasErrorDecision => Result.HasErrorDecision;

        public bool ErrorDecisionPending
        {
            get => Result.ErrorDecisionPending;
            // Writes through to the wrapped result, so any side effect of that setter happens on
            // the shared result, not on a copy.
            set => Result.ErrorDecisionPending = value;
        }

        public bool ErrorDecisionHandled
        {
            get => Result.ErrorDecisionHandled;
            set => Result.ErrorDecisionHandled = value;
        }

        public IDeviceCommandResult RetryResult
        {
            get => Result.RetryResult;
            set => Result.RetryResult = value;
        }

        public void DecideToAbort() => Result.DecideToAbort();
        public void DecideToRetry() => Result.DecideToRetry();
        public void DecideToIgnore() => Result.DecideToIgnore();
        /// <summary>
        /// Disposes the wrapped result itself, which every other holder of that result shares.
        /// </summary>
        public void Dispose() => Result.Dispose();

        /// <summary>
        /// Prints the wait outcome, not the command key or completion text of the wrapped result;
        /// call Result.ToString() for those.
        /// </summary>
        public override string ToString() => WaitResult.ToString();
    }
}
