/*
 * Turns an IDeviceCommandResult into a Task that completes when the command's wait handle is
 * signaled. An already finished or disposed result is handled without waiting. A pending command
 * is bridged through a TaskCompletionSource fed by a thread-pool wait and an optional cancellation
 * token. Both registrations are released by a continuation once that task finishes.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace ELBELIA.Devices
{
    public static class DeviceCommandResultExtensions
    {
        /// <summary>
        /// If the command has completed, this method will complete immediately.
        /// Otherwise, it will asynchronously wait for the command to complete.
        /// If the g-code command has been marked as faulted or canceled, the command's exception
        /// or an OperationCanceledException is surfaced.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public static Task AsTask(this IDeviceCommandResult result, CancellationToken cancellationToken = default)
        {
            if (result is null)
            {
                throw new ArgumentNullException(nameof(result));
            }

            // A disposed result is treated as finished, so the caller gets a completed task
            // instead of an error.
            if (result.IsDisposed)
            {
                return Task.CompletedTask;
            }

            WaitHandle commandWaitHandle;
            // The handle can be disposed between the IsDisposed check and this read, so that race
            // also ends in a completed task.
            try
            {
                commandWaitHandle = result.CommandWaitHandle;
            }
            catch (ObjectDisposedException)
            {
                return Task.CompletedTask;
            }

            if (!result.IsComplete)
            {
                var tcs = new TaskCompletionSource<bool>();

                // Cancelling the token cancels the returned task but not the command itself.
                var timeoutRegistration = cancellationToken.Register(() => tcs.TrySetCanceled());

                // Uses a one-shot wait with no timeout, so the callback runs at most once, and
                // only when the handle is signaled.
                var waitHandleRegistration = ThreadPool.RegisterWaitForSingleObject(
                    commandWaitHandle,
                    HandleWaitHandleSignaled,
                    null,
                    Timeout.Infinite,
                    true);

                void HandleWaitHandleSignaled(object? state, bool timedOut)
                {
                    try
                    {
                        // Returning here still runs the finally block, so a successful command
                        // completes the task with true. If an exception was set first, the later
                        // TrySetCanceled and TrySetResult calls have no effect.
                        if (result.CompletedSuccessfully)
                        {
                            return;
                        }

                        if (result.Exception != null)
                        {
                            tcs.TrySetException(result.Exception);
                        }

                        if (result.Abort)
                        {
                            tcs.TrySetCanceled();
                        }
                    }
                    catch (ObjectDisposedException)
                    {
                        // do nothing
                    }
                    finally
                    {
                        tcs.TrySetResult(true);
                    }
                }

                var continuation = tcs.Task;
                // Runs on success, fault or cancellation alike, so the token registration and the
                // pool wait are always released.
                continuation.ContinueWith(
                    _ =>
                    {
                        timeoutRegistration.Dispose();
                        waitHandleRegistration.Unregister(null);
                    });

                return continuation;
            }

            // For an already completed command, failure is thrown synchronously from AsTask
            // instead of being returned as a faulted task. A failure with neither an exception nor
            // Abort set still returns a completed task.
            if (!result.CompletedSuccessfully)
            {
                if (result.Exception != null)
                {
                    ExceptionDispatchInfo.Capture(result.Exception).Throw();
                }

                if (result.Abort)
                {
                    throw new OperationCanceledException("The command failed and a decision was made to abort");
                }
            }

            return Task.CompletedTask;
        }
    }
}
