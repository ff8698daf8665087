using System;
using System.Threading;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DevicePoll;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Polls a device command again and again while enabled: each poll sends the command, waits
    /// for its result (at most <see cref="CommandTimeout"/>), then waits <see cref="Throttle"/>
    /// before the next. The replies update the properties the poller is registered for.
    /// </summary>
    public class CommandDevicePropertyPoller : IDevicePropertyPoller
    {
        private readonly Func<IDeviceCommandResult> _commandFunction;
        private Thread _pollThread;

        public CommandDevicePropertyPoller(Func<IDeviceCommandResult> commandFunction, string name)
        {
            _commandFunction = commandFunction ?? throw new ArgumentNullException(nameof(commandFunction));
            Name = name;
        }

        public string Name { get; }

        /// <summary>Milliseconds between the end of a poll and the next.</summary>
        public int Throttle { get; set; } = 100;

        public int CommandTimeout { get; set; } = 5000;

        protected object Lock { get; } = new object();

        protected bool PollingEnabled { get; set; }

        /// <summary>Set to cut short the wait between polls.</summary>
        protected ManualResetEvent InternalWaitHandle { get; } = new ManualResetEvent(false);

        public virtual void Enable()
        {
            lock (Lock)
            {
                if (PollingEnabled)
                {
                    return;
                }

                InternalWaitHandle.Reset();
                PollingEnabled = true;
                PollTheFunc(0);
            }
        }

        public virtual void Disable()
        {
            lock (Lock)
            {
                PollingEnabled = false;
                InternalWaitHandle.Set();
            }
        }

        /// <summary>Starts polling after <paramref name="delay"/> milliseconds unless it already runs.</summary>
        protected void PollTheFunc(int delay)
        {
            lock (Lock)
            {
                if (_pollThread != null && _pollThread.IsAlive)
                {
                    return;
                }

                _pollThread = new Thread(() => Poll(delay)) { IsBackground = true, Name = "Poll " + Name };
                _pollThread.Start();
            }
        }

        private void Poll(int delay)
        {
            if (delay > 0)
            {
                InternalWaitHandle.WaitOne(delay);
            }

            while (PollingEnabled)
            {
                try
                {
                    var result = _commandFunction();
                    if (result != null)
                    {
                        WaitHandle.WaitAny(new WaitHandle[] { result.CommandWaitHandle, InternalWaitHandle }, CommandTimeout);
                    }
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception exception)
                {
                    System.Diagnostics.Trace.WriteLine($"Polling {Name} failed: {exception.Message}");
                }

                if (!PollingEnabled)
                {
                    break;
                }

                InternalWaitHandle.WaitOne(Math.Max(0, Throttle));
            }
        }

        public override string ToString() => Name;
    }
}
