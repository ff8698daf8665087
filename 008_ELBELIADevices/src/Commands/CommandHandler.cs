using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace ELBELIA.Devices.Commands
{
    /// <summary>
    /// The outcome of waiting on a command result. The completed names all mean the result
    /// completed in time, whether it succeeded or failed (its CompletedSuccessfully tells which).
    /// </summary>
    public enum CommandHandlerWaitResult
    {
        SatisfiedOnCondition = 0,
        Success = SatisfiedOnCondition,
        Successful = SatisfiedOnCondition,
        Succeeded = SatisfiedOnCondition,
        Completed = SatisfiedOnCondition,
        CompletedSuccessfully = SatisfiedOnCondition,
        CompletedWithSuccess = SatisfiedOnCondition,
        CommandExecutedSuccessfully = SatisfiedOnCondition,
        SuccessIfCompletedOrCompletedWithException = SatisfiedOnCondition,
        Ran = SatisfiedOnCondition,
        None = SatisfiedOnCondition,

        /// <summary>The result did not complete (or its error decision was not taken) in time.</summary>
        Timeout = 1,
        TimedOut = Timeout,
        NoSignal = Timeout,

        /// <summary>The command failed and the decision was to retry it.</summary>
        Retry = 2,

        /// <summary>The command failed and the decision was to abort.</summary>
        Aborted = 3,

        /// <summary>Of several results: this one failed because the device did not answer.</summary>
        NoResponse = 4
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
                return CommandHandlerWaitResult.SatisfiedOnCondition;

            var stopwatch = Stopwatch.StartNew();
            if (!result.IsComplete && !WaitOne(result.CommandWaitHandle, timeout))
            {
                if (!result.IsComplete)
                    return CommandHandlerWaitResult.Timeout;
            }

            if (result.CompletedSuccessfully)
                return CommandHandlerWaitResult.SatisfiedOnCondition;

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

            return CommandHandlerWaitResult.SatisfiedOnCondition;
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
