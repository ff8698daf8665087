/*
 * Checks how CommandProcessor tracks commands by key. ExecuteCommand runs a send delegate and,
 * when it reports success, leaves a pending result under the key until CompleteCommand finishes it
 * with or without an exception. CommandHandler.WaitOnResult and ProcessResult then turn the result
 * into a wait outcome or an exception. Further tests cover failure handlers that may retry, error
 * decisions still pending, key locks blocked by excluded or parent keys, callbacks on keys already
 * completed, and CanCommandWatchdog timing.
 */
using ELBELIA.Devices;
using ELBELIA.Devices.Commands;
using Xunit;

namespace ELBELIA.Tests.Devices.Core
{
    public class CommandProcessorTests
    {
        private const int Key = 0x7A;

        private static CommandProcessor CreateProcessor() => new CommandProcessor(new TraceDeviceLogger("test"));

        [Fact]
        public void SentCommandCompletesWhenItsReplyCompletesTheKey()
        {
            var processor = CreateProcessor();
            IDeviceCommandResult called = null;
            CompletedCommandEventArgs<int> completed = null;
            // Its handlers run before a waiter on the result moves on.
            var completeWhenRaised = true;
            // Starts true so the last check passes only if the handler ran and saw no result
            // complete yet.
            processor.CommandCompleted += (s, e) => { completed = e; completeWhenRaised = e.Results.Any(r => r.IsComplete); };

            var result = processor.ExecuteCommand(() => CommandExecutionState.Success, Key, r => called = r);
            // A second command on a pending key joins it: its delegate throws if run, so the test
            // fails if the send happens again.
            var joined = processor.ExecuteCommand(() => throw new InvalidOperationException("not run again"), Key);

            Assert.False(result.IsComplete);
            Assert.True(joined.IsPending);
            // Completing the key finishes both results, calls the callback and removes the key.
            Assert.True(processor.CompleteCommand(Key));

            Assert.True(result.CompletedSuccessfully);
            Assert.True(joined.CompletedSuccessfully);
            Assert.NotNull(called);
            Assert.Equal(Key, completed.CommandKey);
            Assert.False(completeWhenRaised);
            Assert.Equal(CommandHandlerWaitResult.Success, CommandHandler.WaitOnResult(result, true, 100));
            Assert.False(processor.HasKey(Key));
        }

        [Fact]
        public void FailedReplyCompletesWithTheTransformedException()
        {
            var processor = CreateProcessor();
            CommandFailedEventArgs<int> failed = null;
            processor.CommandFailed += (s, e) => failed = e;

            // The last argument maps the failure exception; the result and the CommandFailed event
            // carry the mapped exception, with the original as its inner exception.
            var result = processor.ExecuteCommand(() => CommandExecutionState.Success, Key, null, false,
                ex => new DeviceCommandException("Settings could not be read", ex));
            processor.CompleteCommand(Key, new TimeoutException("no reply"));

            Assert.True(result.IsComplete);
            Assert.False(result.CompletedSuccessfully);
            Assert.Equal("Settings could not be read", result.Exception.Message);
            Assert.IsType<TimeoutException>(result.Exception.InnerException);
            Assert.Same(result.Exception, failed.Exception);
        }

        [Fact]
        public void CommandThatCannotBeSentFailsAtOnce()
        {
            var processor = CreateProcessor();

            // A send delegate that reports failure completes the result before ExecuteCommand
            // returns and never registers the key.
            var result = processor.ExecuteCommand(() => new CommandExecutionState(new DeviceCommandException("port closed")), Key);

            Assert.True(result.CompletedSynchronously);
            Assert.Equal("port closed", result.Exception.Message);
            Assert.False(processor.HasKey(Key));
            // The static Execute returns a result for a pending send only when passed true; by
            // default it returns null.
            Assert.NotNull(CommandProcessor.Execute(() => CommandExecutionState.Pending, true));
            Assert.Null(CommandProcessor.Execute(() => CommandExecutionState.Pending));
        }

        [Fact]
        public void UnansweredCommandTimesOut()
        {
            var processor = CreateProcessor();
            var result = processor.ExecuteCommand(() => CommandExecutionState.Success, Key);

            // Nothing completes the key, so a 50 ms wait times out, ProcessResult throws the
            // timeout exception, and the key stays registered.
            Assert.Equal(CommandHandlerWaitResult.Timeout, CommandHandler.WaitOnResult(result, true, 50));
            Assert.Throws<DeviceCommandTimedOutException>(() => CommandHandler.ProcessResult(result, false, 10));
            Assert.True(processor.HasKey(Key));
        }

        [Fact]
        public void FailureHandlersDecideOnTheFailedResult()
        {
            var processor = CreateProcessor();
            var offered = new List<bool>();
            // The handler records whether a retry was offered and asks for one whenever it is.
            processor.CommandFailed += (s, e) => { offered.Add(e.CanRetry); if (e.CanRetry) e.Retry = true; };

            var result = processor.ExecuteCommand(() => CommandExecutionState.Success, Key);
            processor.CompleteCommand(Key, new DeviceCommandException("failed"));
            // Passing true as the fourth argument means no retry is offered, so the failure ends
            // as Completed instead of Retry.
            var diagnostic = processor.ExecuteCommand(() => CommandExecutionState.Success, Key, null, true);
            processor.CompleteCommand(Key, new DeviceCommandException("failed"));

            Assert.Equal(new[] { true, false }, offered);
            Assert.Equal(CommandHandlerWaitResult.Retry, CommandHandler.WaitOnResult(result, true, 100));
            Assert.Equal(CommandHandlerWaitResult.Completed, CommandHandler.WaitOnResult(diagnostic, true, 100));
        }

        [Fact]
        public void PendingErrorDecisionIsAwaited()
        {
            var result = new DeviceCommandResult(Key) { ErrorDecisionPending = true };
            // The failure is recorded while an error decision is pending.
            result.Complete(new DeviceCommandException("failed"));

            // Waiting with true holds out for the decision and times out at 50 ms; with false it
            // returns Completed at once, never Success.
            Assert.Equal(CommandHandlerWaitResult.Timeout, CommandHandler.WaitOnResult(result, true, 50));
            Assert.Equal(CommandHandlerWaitResult.Completed, CommandHandler.WaitOnResult(result, false, 50));
            Assert.NotEqual(CommandHandlerWaitResult.Success, CommandHandler.WaitOnResult(result, false, 50));

            // The abort is decided on another thread 20 ms later, which ends the 2 s wait with
            // Aborted.
            Task.Run(() => { Thread.Sleep(20); result.DecideToAbort(); });
            Assert.Equal(CommandHandlerWaitResult.Aborted, CommandHandler.WaitOnResult(result, true, 2000));
        }

        [Fact]
        public void ExcludedKeysBlockTheLockUntilTheyComplete()
        {
            var processor = CreateProcessor();
            // While 0x3A is pending, a lock on 0x38 is refused and 0x3A is reported as the
            // blocker.
            processor.RegisterLockExclusion(0x38, 0x3A);
            processor.ExecuteCommand(() => CommandExecutionState.Success, 0x3A);

            Assert.False(processor.TryLockKey(0x38, out var blocker));
            Assert.Equal(0x3A, blocker);

            var released = new ManualResetEventSlim();
            // The callback on 0x38 is expected to run once 0x3A completes, after which the lock is
            // granted.
            processor.RegisterCallback(0x38, r => released.Set());
            processor.CompleteCommand(0x3A);

            Assert.True(released.Wait(1000));
            Assert.True(processor.TryLockKey(0x38, out _));
        }

        [Fact]
        public void RegisteredParentKeyIsLockedUntilItCompletes()
        {
            // A command of several steps registers its parent key before running step 1.
            var processor = CreateProcessor();
            // Registering a callback, here null, on 0x50 creates a pending result for it, which
            // blocks a lock on 0x51 naming 0x50 until 0x50 completes.
            var parent = processor.RegisterCallback(0x50, null);

            Assert.False(processor.TryLockKey(0x51, out var blocker, 0x50));
            Assert.Equal(0x50, blocker);
            Assert.True(processor.CompleteCommand(0x50));
            Assert.True(parent.CompletedSuccessfully);
        }

        [Fact]
        public void CallbackOnAKeyThatAlreadyCompletedIsCalled()
        {
            // Emulated replies complete a command before its sender registers the callback.
            var processor = CreateProcessor();
            processor.ExecuteCommand(() => CommandExecutionState.Success, Key);
            processor.CompleteCommand(Key);

            var called = new ManualResetEventSlim();
            // The key completed before registration, yet the callback must still run; it is
            // awaited up to 1 s because it need not run on this thread.
            processor.RegisterCallback(Key, r => { if (r.CompletedSuccessfully) called.Set(); });

            Assert.True(called.Wait(1000));
        }

        [Fact]
        public void WatchdogStartedAfterCancelNeverTimesOut()
        {
            var timedOut = 0;
            // Cancelled before Start, this 20 ms watchdog must not fire; the counter is
            // incremented atomically as TimedOut may be raised on another thread.
            var cancelled = new CanCommandWatchdog(new CanCommandKey(0x30, 0x7A), 20);
            cancelled.TimedOut += (s, e) => Interlocked.Increment(ref timedOut);
            cancelled.Cancel();
            cancelled.Start();

            var started = new CanCommandWatchdog(new CanCommandKey(0x30, 0x7B), 20);
            var fired = new ManualResetEventSlim();
            started.TimedOut += (s, e) => fired.Set();
            started.Start();

            // The started watchdog fires within 1 s; by then the cancelled one, with the same
            // timeout, would have fired too.
            Assert.True(fired.Wait(1000));
            Assert.True(started.IsTimedOut);
            Assert.Equal(0, timedOut);
            Assert.False(cancelled.IsWaiting);
        }
    }
}
