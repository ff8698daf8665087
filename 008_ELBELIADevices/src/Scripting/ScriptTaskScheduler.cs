/*
 * Tasks go into a blocking queue, and one background thread, started in the constructor, takes
 * them off first in, first out and runs them one at a time. Dispose closes the queue; the thread
 * runs whatever is still queued and then ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ELBELIA.Devices.Scripting
{
    /// <summary>
    /// Runs its tasks one after another on a single, named background thread.
    /// </summary>
    public class ScriptTaskScheduler : TaskScheduler, IDisposable
    {
        private readonly BlockingCollection<Task> _tasks = new BlockingCollection<Task>();
        private readonly Thread _thread;

        public ScriptTaskScheduler(string name)
        {
            _thread = new Thread(Run) { IsBackground = true, Name = name };
            _thread.Start();
        }

        public override int MaximumConcurrencyLevel => 1;

        private void Run()
        {
            try
            {
                foreach (var task in _tasks.GetConsumingEnumerable())
                {
                    TryExecuteTask(task);
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        protected override void QueueTask(Task task)
        {
            _tasks.Add(task);
        }

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            // A task may run inline only when the caller is already the scheduler's own thread;
            // other threads get false and the task waits in the queue.
            return Thread.CurrentThread == _thread && TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks() => _tasks.ToArray();

        public void Dispose()
        {
            // After this, GetConsumingEnumerable ends once the queue is empty, and queuing another
            // task makes Add throw.
            _tasks.CompleteAdding();
        }
    }
}
