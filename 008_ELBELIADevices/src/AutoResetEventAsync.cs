using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ELBELIA.Devices
{
    /// <summary>
    /// An auto-reset event that is awaited: Set releases one waiter, or stays set until the next
    /// wait when nobody waits.
    /// </summary>
    public class AutoResetEventAsync
    {
        private readonly object _gate = new object();
        private readonly Queue<TaskCompletionSource<bool>> _waiters = new Queue<TaskCompletionSource<bool>>();
        private bool _signaled;

        public AutoResetEventAsync(bool initialState)
        {
            _signaled = initialState;
        }

        public void Set()
        {
            TaskCompletionSource<bool> waiter = null;
            lock (_gate)
            {
                while (_waiters.Count > 0 && waiter == null)
                {
                    var next = _waiters.Dequeue();
                    if (!next.Task.IsCompleted)
                        waiter = next;
                }

                if (waiter == null)
                    _signaled = true;
            }

            waiter?.TrySetResult(true);
        }

        public void Reset()
        {
            lock (_gate)
                _signaled = false;
        }

        /// <summary>
        /// Completes with true when set, false when the timeout passes first.
        /// </summary>
        public async Task<bool> WaitAsync(TimeSpan timeout)
        {
            TaskCompletionSource<bool> waiter;
            lock (_gate)
            {
                if (_signaled)
                {
                    _signaled = false;
                    return true;
                }

                waiter = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                _waiters.Enqueue(waiter);
            }

            if (await Task.WhenAny(waiter.Task, Task.Delay(timeout)).ConfigureAwait(false) == waiter.Task)
                return true;

            // A Set racing the timeout may already have released this waiter.
            return !waiter.TrySetResult(false) && waiter.Task.Result;
        }

        public Task<bool> WaitAsync(int millisecondsTimeout)
        {
            return WaitAsync(TimeSpan.FromMilliseconds(millisecondsTimeout));
        }
    }
}
