// Stand-in for JS.Common.HighPrecisionTimer: a periodic timer (System.Threading.Timer) whose ticks never overlap.
using System;
using System.Threading;

namespace JS.Common
{
    public class HighPrecisionTimer : IDisposable
    {
        private readonly object _gate = new object();
        private readonly Action<object> _callback;
        private readonly object _state;
        private Timer _timer;
        private int _running;
        private bool _disposed;

        public HighPrecisionTimer(int period, Action<object> callback, object state = null)
        {
            if (period <= 0)
                throw new ArgumentOutOfRangeException(nameof(period));

            Period = period;
            _callback = callback ?? throw new ArgumentNullException(nameof(callback));
            _state = state;
        }

        /// <summary>The period in ms.</summary>
        public int Period { get; }

        public bool IsRunning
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
                if (_disposed)
                    throw new ObjectDisposedException(nameof(HighPrecisionTimer));
                if (_timer != null)
                    return;

                _timer = new Timer(Tick, null, Period, Period);
            }
        }

        public void Stop()
        {
            lock (_gate)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        /// <summary>Starts the period over from now.</summary>
        public void Restart()
        {
            lock (_gate)
            {
                Stop();
                Start();
            }
        }

        private void Tick(object state)
        {
            // A tick that comes while the previous one still runs is skipped.
            if (Interlocked.Exchange(ref _running, 1) == 1)
                return;

            try
            {
                _callback(_state);
            }
            finally
            {
                Interlocked.Exchange(ref _running, 0);
            }
        }

        public void Dispose()
        {
            lock (_gate)
            {
                Stop();
                _disposed = true;
            }
        }
    }
}
