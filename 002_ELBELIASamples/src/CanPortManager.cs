/*
 * Shares one lazily created CAN port among callers through PortHandle objects that are counted as
 * active users. GetPort and GetPortAsync create the port on first use, record a new handle, stop
 * the release timer and open the port if it is closed. Disposing a handle calls ReleaseHandle,
 * which starts a one-shot timer once no handles remain. If no handle has been taken by the time
 * the timer fires, the port is detached and disposed, and the next request creates a new one. The
 * port name reported by a serial port is remembered and passed to the provider for later
 * creations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800.CAN.IO;
using Timer = System.Timers.Timer;

namespace ELBELIA.Samples
{
    public class CanPortManager : ICanPortManager
    {
        /// <summary>
        /// Guards the handle list and the _port reference, and orders timer Start and Stop calls
        /// against them.
        /// </summary>
        private readonly object _lock;
        private readonly List<PortHandle> _outstandingHandles;
        private readonly ICanPortProvider _provider;
        private readonly Timer _releaseTimer;
        private ICanPort _port;
        private string _portName;

        /// <summary>
        /// The default grace period between the last handle release and port disposal is 500 ms.
        /// </summary>
        public CanPortManager(ICanPortProvider provider) : this(provider, TimeSpan.FromMilliseconds(500))
        {
        }

        public CanPortManager(ICanPortProvider provider, TimeSpan releaseTime)
        {
            _lock = new object();
            _outstandingHandles = new List<PortHandle>();

            _provider = provider;
            // With AutoReset false the timer fires once per Start, so each idle period leads to at
            // most one release attempt.
            _releaseTimer = new Timer(releaseTime.TotalMilliseconds) {AutoReset = false};
            _releaseTimer.Elapsed += ReleaseTimerElapsed;

            ReleaseTime = releaseTime;
        }

        public TimeSpan ReleaseTime { get; }

        #region Implementation of ICanPortManager

        /// <summary>
        ///     Retrieves a handle for an open CAN port.
        /// </summary>
        /// <returns>A handle for an open CAN port.</returns>
        public PortHandle GetPort()
        {
            PortHandle handle;

            lock (_lock)
            {
                handle = new PortHandle(GetPortInternal(), ReleaseHandle);
                _outstandingHandles.Add(handle);
                // Stopping here cancels a release started by an earlier last-handle disposal. For
                // example, if a handle is disposed and a new one is requested within 500 ms, the
                // same port is reused.
                _releaseTimer.Stop();
            }

            // Opening happens after the lock is released. The handle is already counted, so the
            // timer's empty-list check keeps the port from being disposed meanwhile.
            if (!handle.Port.IsOpen)
            {
                handle.Port.Open();
                // Only a SerialCanPort supplies a name; for any other port type the cast yields
                // null and the name becomes null.
                _portName = (handle.Port as SerialCanPort)?.ConnectedPortName;
            }

            return handle;
        }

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
                // Open runs on a thread-pool thread so that the caller is not blocked while the
                // port connects.
                await Task.Run(() => handle.Port.Open());
                _portName = (handle.Port as SerialCanPort)?.ConnectedPortName;
            }

            return handle;
        }

        private void ReleaseHandle(PortHandle handle)
        {
            lock (_lock)
            {
                _outstandingHandles.Remove(handle);

                // The countdown begins only when the last outstanding handle is removed.
                if (!_outstandingHandles.Any())
                {
                    _releaseTimer.Start();
                }
            }
        }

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
            // _portName is null until some port has been opened and reported a name.
            return _provider.GetCanPort(_portName, null, new Log4NetDeviceLogger());
        }

        private void ReleaseTimerElapsed(object sender, ElapsedEventArgs e)
        {
            ICanPort temp = null;
            lock (_lock)
            {
                // Rechecked under the lock, because a handle may have been taken after the timer
                // started; in that case temp stays null and the port is kept.
                if (!_outstandingHandles.Any())
                {
                    temp = _port;
                    _port = null;
                }
            }

            App.Logger.Debug("Releasing port.");
            // Disposal runs outside the lock. The log line is written even when nothing was
            // released.
            temp?.Dispose();
        }

        #endregion
    }
}
