/*
 * Detects serial ports appearing or disappearing by polling rather than by system notices. A
 * threading timer calls Poll every PollInterval milliseconds. Poll lists the port names through
 * the injected function and compares them with the set kept from the previous poll. It raises
 * DeviceChanged when a name is new or gone. Start takes the first snapshot, so ports already
 * present at start are not reported as added. The snapshot and the timer are only touched under
 * one lock, while the event is raised outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Raises DeviceChanged when a device (a USB CAN converter) is plugged in or removed.
    /// </summary>
    public interface IDeviceChangeNotifier
    {
        event EventHandler<DeviceChangedEventArgs> DeviceChanged;
    }

    public interface IManagedDeviceChangeNotifier : IDeviceChangeNotifier, IDisposable
    {
        void Start();

        void Stop();
    }

    public class DeviceChangedEventArgs : EventArgs
    {
        public DeviceChangedEventArgs(bool deviceAdded, bool deviceRemoved, object sender)
        {
            DeviceAdded = deviceAdded;
            DeviceRemoved = deviceRemoved;
            Sender = sender;
        }

        public bool DeviceAdded { get; }

        public bool DeviceRemoved { get; }

        /// <summary>What reported the change.</summary>
        public object Sender { get; }
    }

    /// <summary>
    /// Watches the serial ports present and raises DeviceChanged when one appears or goes. It
    /// needs no system notices, so it works wherever serial ports can be listed; where none can
    /// be listed it never raises.
    /// </summary>
    public class ManagedDeviceChangeNotifier : IManagedDeviceChangeNotifier
    {
        /// <summary>
        /// Milliseconds between polls, used by Start as both the timer's first delay and its
        /// period.
        /// </summary>
        public const int DefaultPollInterval = 500;

        private readonly object _gate = new object();
        private readonly IDeviceLogger _logger;
        private readonly Func<IEnumerable<string>> _listPorts;
        /// <summary>
        /// Port names of the last poll, de-duplicated ignoring case; null until Start or the first
        /// Poll.
        /// </summary>
        private HashSet<string> _ports;
        /// <summary>
        /// Non-null exactly while polling is started; IsStarted and Start test it under the lock.
        /// </summary>
        private Timer _timer;

        public ManagedDeviceChangeNotifier(IDeviceLogger logger)
            : this(true, logger)
        {
        }

        /// <summary>
        /// Lists ports with SerialPort.GetPortNames, which gives an empty array instead of
        /// throwing.
        /// </summary>
        public ManagedDeviceChangeNotifier(bool start, IDeviceLogger logger)
            : this(start, logger, SerialPort.GetPortNames)
        {
        }

        /// <summary>
        /// listPorts may return null, which is read as no ports. With start true, the first
        /// snapshot is taken here and the first poll comes PollInterval ms later.
        /// </summary>
        public ManagedDeviceChangeNotifier(bool start, IDeviceLogger logger, Func<IEnumerable<string>> listPorts)
        {
            _logger = logger;
            _listPorts = listPorts;
            if (start)
                Start();
        }

        public event EventHandler<DeviceChangedEventArgs> DeviceChanged;

        /// <summary>
        /// Read only by Start, so a change made while started applies after Stop and Start.
        /// </summary>
        public int PollInterval { get; set; } = DefaultPollInterval;

        public bool IsStarted
        {
            get
            {
                lock (_gate)
                    return _timer != null;
            }
        }

        public void Start()
        {
            lock (_gate)
            {
                // A second Start does nothing, so the snapshot is not retaken.
                if (_timer != null)
                    return;

                _ports = ListPorts();
                // When the timer raises DeviceChanged, handlers run on a thread-pool thread.
                _timer = new Timer(Poll, null, PollInterval, PollInterval);
            }
        }

        public void Stop()
        {
            lock (_gate)
            {
                // A later Start retakes the snapshot, so ports added or removed while stopped are
                // not reported.
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>
        /// Compares the ports present with those seen before and raises the change.
        /// </summary>
        public void Poll()
        {
            // Without a previous snapshot (Poll called before Start), the current list is its own
            // baseline and nothing is reported. Example: previous {COM3}, now {COM3, COM4}:
            // ports.Except(previous) yields COM4, so added is true; previous.Except(ports) is
            // empty, so removed is false.
            bool added, removed;
            lock (_gate)
            {
                var ports = ListPorts();
                var previous = _ports ?? ports;
                added = ports.Except(previous).Any();
                removed = previous.Except(ports).Any();
                // The snapshot is replaced on every poll, so each change is reported once.
                _ports = ports;
            }

            // Handlers run after the lock is released, so a slow handler does not hold up Start,
            // Stop or IsStarted on other threads.
            if (added || removed)
            {
                _logger?.DebugFormatted("Serial devices changed (added: {0}, removed: {1})", added, removed);
                DeviceChanged?.Invoke(this, new DeviceChangedEventArgs(added, removed, this));
            }
        }

        /// <summary>
        /// Timer callback: an exception escaping a thread-pool callback would end the process, so
        /// every failure is logged as a warning instead.
        /// </summary>
        private void Poll(object state)
        {
            try
            {
                Poll();
            }
            catch (Exception ex)
            {
                _logger?.Warn("Failed to check for device changes", ex);
            }
        }

        /// <summary>
        /// A throwing or null listing gives an empty set. After ports were present, that makes the
        /// next Poll report them as removed.
        /// </summary>
        private HashSet<string> ListPorts()
        {
            try
            {
                return new HashSet<string>(_listPorts() ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            }
            catch (Exception ex)
            {
                _logger?.Debug("Failed to list the serial ports", ex);
                return new HashSet<string>();
            }
        }

        /// <summary>
        /// Only stops the timer: handlers stay attached and a later Start resumes polling.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }
    }
}
