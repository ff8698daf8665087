/*
 * Enabling and disabling run on worker threads through Task.Run, and a shared lock keeps them from
 * overlapping. Each one raises a cancellable Enabling or Disabling event first. It then calls the
 * abstract EnableDevice or DisableDevice hook and updates IsEnabled. The Enabled or Disabled event
 * is raised after the lock is released, and only if nothing raised it during the call;
 * _raisedState tracks this. A failed enable is undone with a best-effort DisableDevice and always
 * reaches the caller as a DeviceEnableException. The default plot and cycle values wrap the data
 * source's current value and units.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Base of every device: enabling and disabling, its properties and its error, warning and
    /// state events.
    /// </summary>
    public abstract class Device : DeviceModule, IDevice
    {
        /// <summary>
        /// Locked by EnableSynchronously and by the part of DisableSynchronously that follows the
        /// Disabling event, so IsEnabled checks and the device hooks of an enable and a disable
        /// never interleave.
        /// </summary>
        private readonly object _enableLock = new object();

        // True once Enabled is raised and false once Disabled is, so a device whose parts already
        // raised it while enabling or disabling (a Double, from its gauges) does not raise it again.
        private bool? _raisedState;

        protected Device()
            : this(null)
        {
        }

        protected Device(IDeviceLogger logger)
            : base(logger)
        {
        }

        public abstract string Name { get; }

        public abstract string Version { get; }

        public override string ModuleName => Name;

        public override string DisplayName => Name;

        /// <summary>The modules of the device.</summary>
        public virtual ReadOnlyCollection<IDeviceModule> DeviceModules => new List<IDeviceModule>().AsReadOnly();

        public virtual bool EnableEmulator { get; set; }

        public virtual bool SupportsEmulation { get; protected set; }

        public bool IsDeveloperModeActive { get; set; }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Marks the device enabled or disabled without connecting or disconnecting it, as a
        /// Double does its gauges: on a change it ends as an enable or a disable ends, with
        /// <see cref="OnEnabled"/> and Enabled, or with Disabled.
        /// </summary>
        protected internal void SetIsEnabled(bool isEnabled)
        {
            // Returning when nothing changes keeps Enabled or Disabled from being raised twice for
            // the same state.
            if (IsEnabled == isEnabled)
            {
                return;
            }

            // IsEnabled is set before OnEnabled runs, the same order EnableSynchronously uses, so
            // OnEnabled already sees the device as enabled.
            IsEnabled = isEnabled;
            if (isEnabled)
            {
                OnEnabled();
                RaiseDeviceEnabled(new EnabledEventArgs(this, false));
            }
            else
            {
                RaiseDeviceDisabled(new DisabledEventArgs(this, null, false, true));
            }
        }

        /// <summary>
        /// When Name is null, both grouping keys fall back to the runtime type name.
        /// </summary>
        protected override DevicePropertyGrouping DefaultGrouping => new DevicePropertyGrouping(Name ?? GetType().Name, Name ?? GetType().Name) { CategoryDisplayName = DisplayName, GroupDisplayName = DisplayName };

        public event EventHandler<EnabledEventArgs> Enabled;

        public event EventHandler<CancelEventArgs> Enabling;

        public event EventHandler<CancelEventArgs> Disabling;

        public event EventHandler<DisabledEventArgs> Disabled;

        public event EventHandler<ErrorEventArgs> ErrorOccurred;

        public event EventHandler<WarningEventArgs> WarningOccurred;

        /// <summary>Connects the device; false when it could not be enabled.</summary>
        protected abstract bool EnableDevice();

        protected abstract void DisableDevice();

        /// <summary>
        /// Enables the device on a worker thread. Failures come back as a
        /// <see cref="DeviceEnableException"/>.
        /// </summary>
        public Task Enable()
        {
            // Exceptions from EnableSynchronously, including DeviceEnableException, surface when
            // the returned task is awaited.
            return Task.Run(() => EnableSynchronously());
        }

        protected virtual void EnableSynchronously()
        {
            lock (_enableLock)
            {
                // An already enabled device returns here without raising Enabling or Enabled
                // again.
                if (IsEnabled)
                {
                    return;
                }

                var enabling = new CancelEventArgs();
                RaiseEnabling(enabling);
                if (enabling.Cancel)
                {
                    // A cancelled enable throws rather than returning, so a caller awaiting Enable
                    // sees it as a failure; EnableDevice is never called.
                    throw new DeviceEnableException(Properties.Resource.UserAbortedConnection);
                }

                // Cleared so that only a raise made during this attempt can suppress the Enabled
                // raise at the end.
                _raisedState = null;
                try
                {
                    // A false result becomes a DeviceEnableException, which the first catch below
                    // handles.
                    if (!EnableDevice())
                    {
                        throw new DeviceEnableException(string.Format(Properties.Resource.DeviceCouldNotBeEnabled, DisplayName));
                    }

                    // If OnEnabled throws, the general catch below sets IsEnabled back to false
                    // and wraps the exception.
                    IsEnabled = true;
                    OnEnabled();
                }
                catch (DeviceEnableException exception)
                {
                    // Both catches reset IsEnabled, log the error and try to undo a partial
                    // connection. This one rethrows as is; the next one wraps any other exception,
                    // so callers only ever see DeviceEnableException.
                    IsEnabled = false;
                    Logger.Error(exception.Message, exception);
                    DisableAfterFailedEnable();
                    throw;
                }
                catch (Exception exception)
                {
                    IsEnabled = false;
                    Logger.Error(exception.Message, exception);
                    DisableAfterFailedEnable();
                    throw new DeviceEnableException(exception.Message, exception);
                }
            }

            // Raised outside the lock, so handlers run without holding it. The raise is skipped
            // when EnableDevice or OnEnabled already called RaiseDeviceEnabled.
            if (_raisedState != true)
            {
                RaiseDeviceEnabled(new EnabledEventArgs(this, false));
            }
        }

        /// <summary>Runs after <see cref="EnableDevice"/> succeeded, before Enabled is raised.</summary>
        protected virtual void OnEnabled()
        {
        }

        private void DisableAfterFailedEnable()
        {
            // A failing DisableDevice is only logged as a warning, so the original enable failure
            // is what propagates.
            try
            {
                DisableDevice();
            }
            catch (Exception exception)
            {
                Logger.Warn(exception.Message, exception);
            }
        }

        /// <summary>Disables the device on a worker thread, saving its settings first when asked.</summary>
        public Task Disable(bool saveSettings = true)
        {
            return Task.Run(() => DisableSynchronously(saveSettings));
        }

        protected virtual void DisableSynchronously(bool saveSettings)
        {
            // Disabling is raised before the lock is taken and before IsEnabled is checked.
            // Cancelling returns quietly, unlike a cancelled enable.
            var disabling = new CancelEventArgs();
            RaiseDisabling(disabling);
            if (disabling.Cancel)
            {
                return;
            }

            lock (_enableLock)
            {
                // Settings are saved only while the device is still enabled. A failed save is
                // logged and the disable goes on.
                if (saveSettings && IsEnabled)
                {
                    try
                    {
                        SaveSettings();
                    }
                    catch (Exception exception)
                    {
                        Logger.Error(exception.Message, exception);
                    }
                }

                _raisedState = null;
                // DisableDevice runs even on a device that is not enabled. If it throws, IsEnabled
                // stays unchanged, Disabled is not raised, and the exception faults the task.
                DisableDevice();
                IsEnabled = false;
            }

            // Same rule as for Enabled: raised outside the lock and skipped if DisableDevice
            // already raised it.
            if (_raisedState != false)
            {
                RaiseDeviceDisabled(new DisabledEventArgs(this, null, false, true));
            }
        }

        /// <summary>
        /// The default ignores observer, cycle, range and row, and returns the current value. A
        /// null data source gives null.
        /// </summary>
        public virtual PlotValue GetPlotValue(IDataSourceProperty dataSource, int observer, int completedCycles, int range, int row)
        {
            return dataSource == null ? null : new PlotValue(dataSource.Value, dataSource.DevicePropertyUnits);
        }

        public virtual CycleValue GetCycleValue(IDataSourceProperty dataSource, int observer, int currentCycle, int range, int row)
        {
            return dataSource == null ? null : new CycleValue(dataSource.Value, dataSource.DevicePropertyUnits);
        }

        protected internal virtual void RaiseDeviceEnabled(EnabledEventArgs args)
        {
            // The flag is set before invoking, so it counts as raised even with no subscribers.
            _raisedState = true;
            Enabled?.Invoke(this, args);
        }

        protected internal virtual void RaiseDeviceDisabled(DisabledEventArgs args)
        {
            _raisedState = false;
            Disabled?.Invoke(this, args);
        }

        protected internal virtual void RaiseErrorOccurred(ErrorEventArgs e)
        {
            // The error is logged before handlers run, so it is recorded even when no one
            // subscribes.
            Logger.Error(e.Message, e.Exception);
            ErrorOccurred?.Invoke(this, e);
        }

        protected internal virtual void RaiseWarningOccurred(WarningEventArgs e)
        {
            Logger.Warn(e.Message);
            WarningOccurred?.Invoke(this, e);
        }

        protected internal void RaiseEnabling(CancelEventArgs e) => Enabling?.Invoke(this, e);

        protected internal void RaiseDisabling(CancelEventArgs e) => Disabling?.Invoke(this, e);

        /// <summary>
        /// By default this forwards to RaiseErrorOccurred, so logging and the event happen
        /// together.
        /// </summary>
        protected internal virtual void NotifyErrorOccurred(ErrorEventArgs e) => RaiseErrorOccurred(e);

        protected internal virtual void NotifyWarningOccurred(WarningEventArgs e) => RaiseWarningOccurred(e);

        protected override void Dispose(bool disposing)
        {
            // A repeated Dispose returns here without touching the device.
            if (IsDisposed)
            {
                return;
            }

            // Only on an explicit dispose of an enabled device. DisableDevice is called directly,
            // with no Disabling or Disabled events and no settings save. A failure is logged, and
            // IsEnabled is still cleared.
            if (disposing && IsEnabled)
            {
                try
                {
                    DisableDevice();
                }
                catch (Exception exception)
                {
                    Logger.Warn(exception.Message, exception);
                }

                IsEnabled = false;
            }

            IsDisposed = true;
            base.Dispose(disposing);
        }

        /// <summary>
        /// A null DisplayName falls back to the type name.
        /// </summary>
        public override string ToString() => DisplayName ?? GetType().Name;
    }
}
