/*
 * Shares a single lazily created CAN port among callers and closes it only after a quiet period.
 * Each GetPort or GetPortAsync call registers a PortHandle under the lock and stops the release
 * timer. Disposing a handle removes it, and when no handles remain a one-shot timer starts. If the
 * timer fires while the list is still empty, the port is detached and disposed, and the next
 * request creates a fresh one through the provider using the last connected port name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800.CAN.IO;

namespace ELBELIA.ServiceApp
{
    public class CanPortManager : ICanPortManager
    {
        /// <summary>
        /// Guards _outstandingHandles, _port and the start/stop of _releaseTimer so that acquiring
        /// and releasing cannot interleave.
        /// </summary>
        private readonly object _lock;
        private readonly List<PortHandle> _outstandingHandles;
        private readonly ICanPortProvider _provider;
        /// <summary>
        /// AutoReset is false, so each time the last handle is released, one disposal check is
        /// scheduled, not a repeating one.
        /// </summary>
        private readonly Timer _releaseTimer;
        private ICanPort _port;
        /// <summary>
        /// Null until a port is first opened; it is set to null again if the opened port is not a
        /// SerialCanPort.
        /// </summary>
        private string _portName;

        /// <summary>
        /// Uses a default grace period of 500 ms between the last release and disposal.
        /// </summary>
        public CanPortManager(ICanPortProvider provider) : this(provider, TimeSpan.FromMilliseconds(500))
        {
        }

        public CanPortManager(ICanPortProvider provider, TimeSpan releaseTime)
        {
            _lock = new object();
            _outstandingHandles = new List<PortHandle>();
            _provider = provider;
            _releaseTimer = new Timer(releaseTime.TotalMilliseconds) {AutoReset = false};
            _releaseTimer.Elapsed += ReleaseTimerElapsed;
            ReleaseTime = releaseTime;
        }

        public TimeSpan ReleaseTime { get; }

        /// <summary>
        /// Stopping the timer under the lock means a pending release cannot dispose a port that has
        /// just been handed out; the port is opened outside the lock, only when it is not already
        /// open.
        /// </summary>
        public PortHandle GetPort()
        {
            PortHandle handle;
            lock (_lock)
            {
                handle = new PortHandle(GetPortInternal(), ReleaseHandle);
                _outstandingHandles.Add(handle);
                _releaseTimer.Stop();
            }

            if (!handle.Port.IsOpen)
            {
                handle.Port.Open();
                _portName = (handle.Port as SerialCanPort)?.ConnectedPortName;
            }

            return handle;
        }

        /// <summary>
        /// Works like GetPort, but Open runs on the thread pool so the awaiting caller is not
        /// blocked while the port opens.
        /// </summary>
        public async Task<PortHandle> GetPortAsync()
        {
            PortHandle handle;
            lock (_lock)
            {
                handle = new PortHandle(GetPortInternal(), ReleaseHandle);
                _outstandingHandles.Add(handle);
                _releaseTimer.Stop();
            }

            if (!handle.Port.IsOpen)
            {
                await Task.Run(() => handle.Port.Open());
                _portName = (handle.Port as SerialCanPort)?.ConnectedPortName;
            }

            return handle;
        }

        /// <summary>
        /// This is the release action given to every PortHandle. The timer starts only when the
        /// list becomes empty, so a caller that re-acquires within ReleaseTime gets the same open
        /// port.
        /// </summary>
        private void ReleaseHandle(PortHandle handle)
        {
            lock (_lock)
            {
                _outstandingHandles.Remove(handle);
                if (!_outstandingHandles.Any())
                {
                    _releaseTimer.Start();
                }
            }
        }

        /// <summary>
        /// Must be called while holding _lock; creates the port on first use or after
        /// ReleaseTimerElapsed has set it to null.
        /// </summary>
        private ICanPort GetPortInternal()
        {
            if (_port == null)
            {
                _port = CreatePort();
                App.Logger.Debug("Creating port.");
            }

            return _port;
        }

        private ICanPort CreatePort()
        {
            return _provider.GetCanPort(_portName, null, new Log4NetDeviceLogger());
        }

        /// <summary>
        /// Dispose is called outside the lock to keep the lock short; when handles exist, device
        /// stays null and nothing is disposed, though the debug line is still logged.
        /// </summary>
        private void ReleaseTimerElapsed(object sender, ElapsedEventArgs e)
        {
            ICanPort device = null;
            lock (_lock)
            {
                // A handle taken after the timer fired keeps the port alive.
                if (!_outstandingHandles.Any())
                {
                    device = _port;
                    _port = null;
                }
            }

            App.Logger.Debug("Releasing port.");
            device?.Dispose();
        }
    }
}
