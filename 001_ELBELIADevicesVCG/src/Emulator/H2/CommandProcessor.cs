namespace ELBELIA.Devices.VCG.Emulator.H2
{
    using JS.Common;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Provides a base class for command processors.
    /// </summary>
    /// <typeparam name="TCommand">The type of the command.</typeparam>
    public abstract partial class CommandProcessor<TCommand> : IDisposable
    {
        /// <summary>
        /// Serializes Start and Stop. Monitor locks are reentrant, so Start can call Stop while
        /// holding this lock.
        /// </summary>
        private readonly object _lock = new object();
        private Thread _thread;
        private CancellationTokenSource _stop;

        [ThreadStatic]
        private static CancellationToken _controlThreadStop;

        /// <summary>
        /// Gets the command queue.
        /// </summary>
        protected MessageQueue<TCommand> CommandQueue { get; } = new MessageQueue<TCommand>();

        /// <summary>
        /// Contains the task performed by the device control thread.
        /// </summary>
        /// <remarks>
        /// The thread processing this command loop must send a CanComException exception to indicate faults
        /// encountered during the communications process. Other exceptions will cause operational issues
        /// with the process executing the loop.
        /// </remarks>
        protected abstract void ControlTask();

        /// <summary>
        /// Finalizes an instance of the <see cref="CommandProcessor{TCommand}"/> class, normally releasing unmanaged
        /// resources if the <see cref="Dispose()"/> method was not called.
        /// </summary>
        ~CommandProcessor()
        {
            Dispose(false);
        }

        /// <summary>
        /// Sends the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        public void SendCommand(TCommand command)
        {
            CommandQueue.Send(command);
        }

        /// <summary>
        /// Performs this device's start operation, in addition to any acquisition-specific operations.
        /// </summary>
        public virtual void Start()
        {
            lock (_lock)
            {
                if (_thread != null)
                {
                    // Ensure thread does not leak if start is called twice.
                    Stop();
                }

                // The control thread runs until Stop cancels its waits; it is a background
                // thread so it never keeps the process alive.
                _stop = new CancellationTokenSource();
                var stop = _stop.Token;
                _thread = new Thread(() => RunControlTask(stop)) { IsBackground = true };
                _thread.Start();
            }
        }

        /// <summary>
        /// Performs this device's stop operation, in addition to any acquisition-specific operations.
        /// </summary>
        public virtual void Stop()
        {
            lock (_lock)
            {
                if (_thread == null)
                {
                    return;
                }

                // The thread ends by its own loop: the next wait sees the cancellation. A stop
                // from the control thread itself returns at once; any other caller waits for it.
                var thread = _thread;
                _thread = null;
                _stop.Cancel();
                if (thread != Thread.CurrentThread)
                {
                    thread.Join(1000);
                }
            }
        }

        private void RunControlTask(CancellationToken stop)
        {
            _controlThreadStop = stop;
            try
            {
                ControlTask();
            }
            catch (Exception) when (stop.IsCancellationRequested)
            {
                // Stopped: the control loop ends here.
            }
        }

        /// <summary>
        /// Waits for the next command; throws OperationCanceledException once stopped.
        /// </summary>
        private TCommand NextCommand()
        {
            var stop = _controlThreadStop;
            TCommand command;
            while (!CommandQueue.TryWaitMessage(100, out command))
            {
                stop.ThrowIfCancellationRequested();
            }

            stop.ThrowIfCancellationRequested();
            return command;
        }

        /// <summary>
        /// Waits for any of the specified commands; other commands are consumed and lost.
        /// </summary>
        protected TCommand WaitAnyCommand(IEnumerable<TCommand> commands)
        {
            return WaitCommandWhere(c => commands.Contains(c));
        }

        /// <summary>
        /// Waits for any of the specified commands.
        /// </summary>
        /// <param name="commands">The commands.</param>
        /// <returns>The command.</returns>
        protected TCommand WaitAnyCommand(params TCommand[] commands)
        {
            return WaitAnyCommand((IEnumerable<TCommand>)commands);
        }

        /// <summary>
        /// Performs the 'WaitCommand' until the specified command.
        /// </summary>
        /// <param name="command">The command.</param>
        protected void WaitCommand(TCommand command)
        {
            TCommand inbound;
            do
            {
                // Commands that do not match are consumed and lost.
                inbound = NextCommand();
            }
            while (!inbound.Equals(command));
        }

        /// <summary>
        /// Waits for the next command without selectivity.
        /// </summary>
        protected TCommand WaitCommand()
        {
            return NextCommand();
        }

        /// <summary>
        /// Waits the command until the specified predicate is satisfied.
        /// </summary>
        /// <param name="predicate">The predicate.</param>
        /// <returns>The command satisfying the predicate.</returns>
        protected TCommand WaitCommandWhere(Predicate<TCommand> predicate)
        {
            TCommand inbound;
            do
            {
                inbound = NextCommand();
            }
            while (!predicate(inbound));

            return inbound;
        }

        /// <summary>
        /// Performs the 'Dispose' operation.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Stop comes first, so the control thread is told to end before the queue it waits
            // on is disposed.
            Stop();
            CommandQueue.Dispose();
        }
    }
}
