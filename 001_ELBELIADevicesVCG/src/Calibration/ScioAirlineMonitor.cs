using System;
using System.Threading;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.VCG.Commands;
using JS.Common;

namespace ELBELIA.Devices.VCG.Calibration
{
    /// <summary>
    /// Watches the SCiO's airlines while the self-test waits for the user to remove them: the
    /// gateway sends the airline state when it changes, and the monitor also reads it every
    /// second. <see cref="AirlinesRemoved"/> is raised once, when the SCiO reports them
    /// disconnected; the monitor then stops.
    /// </summary>
    public class ScioAirlineMonitor : IDisposable
    {
        private const int PollInterval = 1000;

        private readonly CommandProperty<bool?> _airlines;
        private readonly Timer _poll;
        private int _stopped;

        public ScioAirlineMonitor(ScioCalibrationState state)
        {
            _airlines = state.H3.Commands.Scio.AirlinesConnected;
            _airlines.ValueChanged += OnAirlinesChanged;
            _poll = new Timer(Poll, null, Timeout.Infinite, Timeout.Infinite);
            _poll.Change(0, Timeout.Infinite);
        }

        public event EventHandler AirlinesRemoved;

        private void OnAirlinesChanged(object sender, ValueChangedEventArgs<bool?> e)
        {
            if (e.NewValue == false)
                Removed();
        }

        private void Poll(object state)
        {
            CommandHandler.WaitOnResult(_airlines.Query(), false, PollInterval);
            if (_airlines.Value == false)
            {
                Removed();
                return;
            }

            try
            {
                if (_stopped == 0)
                    _poll.Change(PollInterval, Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Removed()
        {
            if (Interlocked.Exchange(ref _stopped, 1) == 1)
                return;

            Stop();
            AirlinesRemoved?.Invoke(this, EventArgs.Empty);
        }

        private void Stop()
        {
            _airlines.ValueChanged -= OnAirlinesChanged;
            _poll.Dispose();
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _stopped, 1) == 0)
                Stop();
        }
    }
}
