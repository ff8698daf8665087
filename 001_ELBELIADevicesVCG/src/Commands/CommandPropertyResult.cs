using System;
using System.Threading;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    /// The result of writing a <see cref="CommandProperty{T}"/>: it completes as the write
    /// completes, and tells its <see cref="Completed"/> handlers then (at once, for a handler added
    /// after completion).
    /// </summary>
    public class CommandPropertyResult : DeviceCommandResult
    {
        private readonly object _handlersLock = new object();
        private EventHandler<CommandEventArgs> _completed;
        private bool _notified;

        internal CommandPropertyResult(IDeviceCommandResult write)
            : base(write.CommandKey)
        {
            if (write.IsComplete)
            {
                Finish(write);
                return;
            }

            // The write's handle is disposed once the command has completed it, so a disposed
            // handle means the write is already complete.
            try
            {
                ThreadPool.RegisterWaitForSingleObject(write.CommandWaitHandle, (state, timedOut) => Finish(write), null, Timeout.Infinite, true);
            }
            catch (ObjectDisposedException)
            {
                Finish(write);
            }
        }

        public new event EventHandler<CommandEventArgs> Completed
        {
            add
            {
                lock (_handlersLock)
                {
                    if (!_notified)
                    {
                        _completed += value;
                        return;
                    }
                }

                value(this, new CommandEventArgs(this));
            }
            remove
            {
                lock (_handlersLock)
                    _completed -= value;
            }
        }

        /// <summary>Runs <paramref name="action"/> when the write completes successfully.</summary>
        public void CommandSucceeded(Action<CommandEventArgs> action)
        {
            Completed += (sender, args) =>
            {
                if (CompletedSuccessfully)
                    action(args);
            };
        }

        private void Finish(IDeviceCommandResult write)
        {
            if (!Complete(write.IsComplete ? write.Exception : new DeviceCommandException("The write was dropped before it completed"), write.CompletedSynchronously))
                return;

            EventHandler<CommandEventArgs> handlers;
            lock (_handlersLock)
            {
                _notified = true;
                handlers = _completed;
                _completed = null;
            }

            handlers?.Invoke(this, new CommandEventArgs(this));
        }
    }
}
