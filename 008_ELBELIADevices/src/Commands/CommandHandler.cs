using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace ELBELIA.Devices.Commands
{
    /// <summary>
    /// The outcome of waiting on a command result. A result that completed in time reads as
    /// Success when it succeeded and as CompletedWithError when it failed; the names that only
    /// say the wait ended (Completed, SatisfiedOnCondition, Ran, None,
    /// SuccessIfCompletedOrCompletedWithException) compare equal to both.
    /// </summary>
    public readonly struct CommandHandlerWaitResult : IEquatable<CommandHandlerWaitResult>
    {
        private const int CompletedEither = -1;
        private readonly int _value;
        private readonly string _name;

        private CommandHandlerWaitResult(int value, string name)
        {
            _value = value;
            _name = name;
        }

        public static readonly CommandHandlerWaitResult Success = new CommandHandlerWaitResult(0, nameof(Success));
        public static readonly CommandHandlerWaitResult Successful = Success, Succeeded = Success, CompletedSuccessfully = Success,
            CompletedWithSuccess = Success, CommandExecutedSuccessfully = Success;

        /// <summary>The result completed in time with an error.</summary>
        public static readonly CommandHandlerWaitResult CompletedWithError = new CommandHandlerWaitResult(5, nameof(CompletedWithError));

        /// <summary>The result completed in time, whether it succeeded or failed.</summary>
        public static readonly CommandHandlerWaitResult Completed = new CommandHandlerWaitResult(CompletedEither, nameof(Completed));
        public static readonly CommandHandlerWaitResult SatisfiedOnCondition = Completed, Ran = Completed, None = Completed,
            SuccessIfCompletedOrCompletedWithException = Completed;

        /// <summary>The result did not complete (or its error decision was not taken) in time.</summary>
        public static readonly CommandHandlerWaitResult Timeout = new CommandHandlerWaitResult(1, nameof(Timeout));
        public static readonly CommandHandlerWaitResult TimedOut = Timeout, NoSignal = Timeout;

        /// <summary>The command failed and the decision was to retry it.</summary>
        public static readonly CommandHandlerWaitResult Retry = new CommandHandlerWaitResult(2, nameof(Retry));

        /// <summary>The command failed and the decision was to abort.</summary>
        public static readonly CommandHandlerWaitResult Aborted = new CommandHandlerWaitResult(3, nameof(Aborted));

        /// <summary>Of several results: this one failed because the device did not answer.</summary>
        public static readonly CommandHandlerWaitResult NoResponse = new CommandHandlerWaitResult(4, nameof(NoResponse));

        private bool IsCompletion => _value == Success._value || _value == CompletedWithError._value;

        public bool Equals(CommandHandlerWaitResult other) =>
            _value == other._value || (_value == CompletedEither && other.IsCompletion) || (other._value == CompletedEither && IsCompletion);

        public override bool Equals(object obj) => obj is CommandHandlerWaitResult other && Equals(other);

        public override int GetHashCode() => IsCompletion || _value == CompletedEither ? 0 : _value;

        public static bool operator ==(CommandHandlerWaitResult left, CommandHandlerWaitResult right) => left.Equals(right);

        public static bool operator !=(CommandHandlerWaitResult left, CommandHandlerWaitResult right) => !left.Equals(right);

        /// <summary>0 success, 1 timeout, 2 retry, 3 aborted, 4 no response, 5 completed with error.</summary>
        public static explicit operator int(CommandHandlerWaitResult result) => result._value;

        public override string ToString() => _name ?? nameof(Success);
    }

    /// <summary>
    /// Blocking waits on command results.
    /// </summary>
    public static class CommandHandler
    {
        /// <summary>
        /// Waits for the result to complete. With waitOnDecision, a failed result whose error
        /// decision is pending is also waited on until the decision is taken; Aborted and Retry
        /// report that decision.
        /// </summary>
        public static CommandHandlerWaitResult WaitOnResult(IDeviceCommandResult result, bool waitOnDecision = true, int timeout = Timeout.Infinite)
        {
            if (result == null)
                return CommandHandlerWaitResult.Success;

            var stopwatch = Stopwatch.StartNew();
            if (!result.IsComplete && !WaitOne(result.CommandWaitHandle, timeout))
            {
                if (!result.IsComplete)
                    return CommandHandlerWaitResult.Timeout;
            }

            if (result.CompletedSuccessfully)
                return CommandHandlerWaitResult.Success;

            if (waitOnDecision && result.ErrorDecisionPending && !result.IsDisposed)
            {
                var remaining = timeout == Timeout.Infinite
                    ? Timeout.Infinite
                    : Math.Max(0, timeout - (int)stopwatch.ElapsedMilliseconds);
                if (!WaitOne(result.ErrorDecisionWaitHandle, remaining) && result.ErrorDecisionPending)
                    return CommandHandlerWaitResult.Timeout;
            }

            if (result.Abort)
                return CommandHandlerWaitResult.Aborted;

            if (result.Retry)
                return CommandHandlerWaitResult.Retry;

            return CommandHandlerWaitResult.CompletedWithError;
        }

        public static CommandHandlerWaitResult Wait(IDeviceCommandResult result, bool waitOnDecision = true, int timeout = Timeout.Infinite)
        {
            return WaitOnResult(result, waitOnDecision, timeout);
        }

        /// <summary>
        /// Waits on every result within one timeout. The first item is Timeout when any result
        /// did not complete, Aborted when any was aborted, else the completed value; the second
        /// holds each result's own outcome in order.
        /// </summary>
        public static Tuple<CommandHandlerWaitResult, IList<CommandHandlerWaitResult>> WaitOnMultipleResults(
            IList<IDeviceCommandResult> results, bool waitOnDecision = true, int timeout = Timeout.Infinite)
        {
            var outcomes = new List<CommandHandlerWaitResult>();
            var stopwatch = Stopwatch.StartNew();

            foreach (var result in results ?? new List<IDeviceCommandResult>())
            {
                var remaining = timeout == Timeout.Infinite
                    ? Timeout.Infinite
                    : Math.Max(0, timeout - (int)stopwatch.ElapsedMilliseconds);
                var outcome = WaitOnResult(result, waitOnDecision, remaining);
                if (outcome == CommandHandlerWaitResult.SatisfiedOnCondition && result != null &&
                    result.Exception is DeviceCommandTimedOutException)
                    outcome = CommandHandlerWaitResult.NoResponse;
                outcomes.Add(outcome);
            }

            var overall = CommandHandlerWaitResult.SatisfiedOnCondition;
            if (outcomes.Contains(CommandHandlerWaitResult.Timeout))
                overall = CommandHandlerWaitResult.Timeout;
            else if (outcomes.Contains(CommandHandlerWaitResult.Aborted))
                overall = CommandHandlerWaitResult.Aborted;

            return Tuple.Create(overall, (IList<CommandHandlerWaitResult>)outcomes);
        }

        /// <summary>
        /// Waits on the result and throws when it did not succeed: a timeout as
        /// DeviceCommandTimedOutException, an abort as OperationCanceledException, a failure as
        /// its own exception.
        /// </summary>
        public static CommandHandlerWaitResult ProcessResult(IDeviceCommandResult result, bool waitOnDecision = true, int timeout = Timeout.Infinite)
        {
            var waitResult = WaitOnResult(result, waitOnDecision, timeout);
            if (waitResult == CommandHandlerWaitResult.Timeout)
                throw new DeviceCommandTimedOutException($"The command did not complete within {timeout} ms.");

            if (waitResult == CommandHandlerWaitResult.Aborted)
                throw new OperationCanceledException("The command failed and a decision was made to abort.", result?.Exception);

            if (result != null && result.Exception != null && !result.Ignore)
                ExceptionDispatchInfo.Capture(result.Exception).Throw();

            return waitResult;
        }

        private static bool WaitOne(WaitHandle handle, int timeout)
        {
            try
            {
                return handle.WaitOne(timeout);
            }
            catch (ObjectDisposedException)
            {
                return true;
            }
        }
    }
}
