/*
 * Runs a one-shot countdown that raises TimeoutOccurred when it expires, and can pause it while
 * any registered dependency reports itself halted. Dependencies call back through IsHaltedChanged.
 * The remaining time is reduced by the elapsed time on halt, and the countdown restarts with what
 * is left once no dependency is halted. Halting is only re-evaluated on those events, not inside
 * Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ELBELIA.Devices.DeviceProperties;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
	public class TimeoutProvider : IDisposable
	{
		readonly List<TimeoutDependency> _timeoutDependencies = new List<TimeoutDependency>();
		
		private bool _isTimeoutHalted;
		private int _remainingTimeout;
		private DateTime _timeoutStart;
		private Timer _watchdog;
		
		public event EventHandler TimeoutOccurred;

		public bool IsRunning { get; private set; }
		
		public int Timeout { get; private set; }

		public void AddDependency(TimeoutDependency dep)
		{
			_timeoutDependencies.Add(dep);
			dep.IsHaltedChanged += OnTimeoutDependencyIsHaltedChanged;
		}

		public void AddDependency(DeviceProperty property, Predicate<DeviceProperty> expression)
		{
			AddDependency(new DevicePropertyTimeoutDependency(property, expression));
		}

		public void AddDependency<T>(DeviceProperty<T> property, Predicate<T> expression)
		{
			AddDependency(new DevicePropertyTimeoutDependency<T>(property, prop => expression(prop.Value)));
		}

		private void OnTimeoutDependencyIsHaltedChanged(object sender, ValueChangedEventArgs<bool> e)
		{
			InvalidateIsTimeoutHalted();
		}

		private void InvalidateIsTimeoutHalted()
		{
			if (!IsRunning)
			{
				return;
			}

			// The countdown is paused if any dependency is halted. Returning when the state is
			// unchanged keeps repeated events from double-subtracting the elapsed time.
			var isTimeoutHalted = _timeoutDependencies.Any(dep => dep.IsHalted);
			if (isTimeoutHalted == _isTimeoutHalted)
			{
				return;
			}

			if (isTimeoutHalted)
			{
				//dependency has become halted
				_watchdog?.Dispose();
				// The elapsed time is subtracted and clamped at zero. For example, Start(5000)
				// halted after 2000 ms leaves 3000.
				_remainingTimeout = (int) Math.Max(_remainingTimeout - DateTime.Now.Subtract(_timeoutStart).TotalMilliseconds, 0);
			}
			else
			{
				//dependency has been lifted
				_timeoutStart = DateTime.Now;
				// Resuming calls Start with the remainder, which also sets Timeout to that
				// remainder. A remainder of 0 raises TimeoutOccurred immediately.
				Start(_remainingTimeout);
			}

			_isTimeoutHalted = isTimeoutHalted;
		}

		private void RaiseTimeoutOccurred()
		{
			TimeoutOccurred?.Invoke(this, EventArgs.Empty);
		}

		public void Start(int timeout)
		{
			_timeoutStart = DateTime.Now;
			_remainingTimeout = Timeout = timeout;
			// Stop runs after the fields are set, so it only discards the previous timer and
			// clears IsRunning.
			Stop();
			_isTimeoutHalted = false;
			if (timeout > 0)
			{
				// A period of Infinite makes the timer fire once after the given delay.
				_watchdog = new Timer(OnTimeout, timeout, timeout, System.Threading.Timeout.Infinite);
				IsRunning = true;
			}
			else
			{
				// A timeout of zero or less raises the event synchronously and leaves IsRunning
				// false.
				RaiseTimeoutOccurred();
			}
		}

		public void Stop()
		{
			Dispose();
		}

		private void OnTimeout(object state)
		{
			// A callback that arrives after Stop or Dispose is ignored.
			if (!IsRunning)
			{
				return;
			}

			IsRunning = false;
			RaiseTimeoutOccurred();
		}

		public void Dispose()
		{
			_watchdog?.Dispose();
			IsRunning = false;
		}
	}
}
