// Stand-in for JS.Common.MessageQueue<T>: a blocking queue between threads; disposing it releases the waiting readers.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace JS.Common
{
    public class MessageQueue<T> : IDisposable
    {
        private readonly BlockingCollection<T> _messages = new BlockingCollection<T>();
        private readonly CancellationTokenSource _disposed = new CancellationTokenSource();

        public int Count => _messages.Count;

        public void Send(T message)
        {
            _messages.Add(message);
        }

        /// <summary>
        /// Waits for the next message. Throws OperationCanceledException once the queue is
        /// disposed, which ends the reader's loop.
        /// </summary>
        public T WaitMessage()
        {
            return _messages.Take(_disposed.Token);
        }

        /// <summary>
        /// Waits for the next message up to the timeout (ms); false when none came.
        /// </summary>
        public bool TryWaitMessage(int timeout, out T message)
        {
            return _messages.TryTake(out message, timeout, _disposed.Token);
        }

        public void Dispose()
        {
            if (_disposed.IsCancellationRequested)
                return;

            _disposed.Cancel();
            _messages.CompleteAdding();
        }
    }
}
