// Stands in for DorneBex.Mvvm.Notification.AsyncMessage of the maker's MVVM library: a messenger message the sender awaits until its recipients' work is done.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace DorneBex.Mvvm.Notification
{
    public abstract class AsyncMessage
    {
        private readonly List<Task> _replies = new();

        /// <summary>Runs a recipient's work; the sender's await waits for it.</summary>
        public Task HandleAsync(Func<Task> handler)
        {
            var task = handler();
            Reply(task);
            return task;
        }

        public void Reply(Task task)
        {
            lock (_replies) _replies.Add(task);
        }

        public TaskAwaiter GetAwaiter()
        {
            lock (_replies) return Task.WhenAll(_replies.ToArray()).GetAwaiter();
        }
    }
}
