/*
 * Base class for device modules that manages settings and diagnostic polling on top of
 * ComponentContainer. Saving or refreshing settings runs the registered command delegates in
 * registration order, or falls back to the base per-setting behaviour when none are registered.
 * Each command's result is waited on for at most SettingsRefreshTimeout, and any failure is only
 * logged. Enabling diagnostics sets IsDiagnosticsEnabled before the pollers start, and disabling
 * clears it only after they stop. Dispose also stops the pollers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DevicePoll;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    /// <summary>
    /// A module of a device (a board on the bus or a logical part) with its own properties.
    /// </summary>
    public interface IDeviceModule : IComponentContainer, ISettingsProvider, IInfoProvider, IDiagnosticsProvider, IDataSourcesProvider
    {
        string ModuleName { get; }

        string DisplayName { get; }

        bool IsEnabled { get; }

        IDeviceLogger Logger { get; }

        IReadOnlyList<DeviceProperty> RegisteredProperties { get; }
    }

    /// <summary>
    /// Base of device modules: properties, settings refreshed and stored through registered
    /// commands, and diagnostics polled while enabled.
    /// </summary>
    public abstract class DeviceModule : ComponentContainer, IDeviceModule, IDisposable
    {
        /// <summary>
        /// Once any store command is registered, SaveSettings stops using the base per-setting save
        /// entirely; refresh commands in the next list work the same way for RefreshSettings.
        /// </summary>
        private readonly List<Func<IDeviceCommandResult>> _storeSettingCommands = new List<Func<IDeviceCommandResult>>();
        private readonly List<Func<IDeviceCommandResult>> _refreshSettingCommands = new List<Func<IDeviceCommandResult>>();
        private bool _isEnabled;

        protected DeviceModule()
            : this(null)
        {
        }

        /// <summary>
        /// The logger is handed to ComponentContainer; the parameterless constructor passes null.
        /// </summary>
        protected DeviceModule(IDeviceLogger logger)
            : base(logger)
        {
        }

        public abstract string ModuleName { get; }

        public override string DisplayName => ModuleName;

        /// <summary>Time the pollers get to stop when diagnostics are disabled.</summary>
        public int DiagnosticDisableTimeout { get; set; } = 5000;

        /// <summary>
        /// Milliseconds RunSettingsCommand waits on each command's handle before logging a warning;
        /// the command itself is not cancelled.
        /// </summary>
        public int SettingsRefreshTimeout { get; set; } = 5000;

        public virtual bool IsEnabled
        {
            get => _isEnabled;
            protected set => _isEnabled = value;
        }

        /// <summary>
        /// A new grouping is built on every read, and the module's type name is used when
        /// ModuleName is null.
        /// </summary>
        protected override DevicePropertyGrouping DefaultGrouping => new DevicePropertyGrouping(ModuleName ?? GetType().Name, ModuleName ?? GetType().Name) { CategoryDisplayName = DisplayName, GroupDisplayName = DisplayName };

        #region Settings

        /// <summary>
        /// No duplicate check: registering the same delegate twice runs it twice on every save.
        /// </summary>
        protected void RegisterStoreSettingCommand(Func<IDeviceCommandResult> command)
        {
            _storeSettingCommands.Add(command);
        }

        protected void RegisterRefreshSettingCommand(Func<IDeviceCommandResult> command)
        {
            _refreshSettingCommands.Add(command);
        }

        /// <summary>Runs the store commands, or stores each setting when there are none.</summary>
        public override void SaveSettings()
        {
            if (_storeSettingCommands.Count == 0)
            {
                base.SaveSettings();
                return;
            }

            foreach (var command in _storeSettingCommands)
            {
                RunSettingsCommand(command, Properties.Resource.FailedToStoreSettingsFormat);
            }

            // Raised once after every command has run, including when some only produced warnings.
            RaiseSettingsSaved();
        }

        /// <summary>Runs the refresh commands, or queries each setting when there are none.</summary>
        public override void RefreshSettings()
        {
            if (_refreshSettingCommands.Count == 0)
            {
                base.RefreshSettings();
                return;
            }

            foreach (var command in _refreshSettingCommands)
            {
                RunSettingsCommand(command, Properties.Resource.FailedToRefreshFormat);
            }
        }

        /// <summary>
        /// A null result counts as nothing to wait for and logs nothing. If the handle is not
        /// signalled in time, only the timeout warning is logged and success is not checked.
        /// Example: with the default 5000, a command that answers after 7 s logs the first warning.
        /// </summary>
        private void RunSettingsCommand(Func<IDeviceCommandResult> command, string failureFormat)
        {
            var result = command();
            if (result != null && !result.CommandWaitHandle.WaitOne(SettingsRefreshTimeout))
            {
                Logger.Warn(string.Format(failureFormat, DisplayName));
            }
            else if (result != null && !result.CompletedSuccessfully)
            {
                Logger.Warn(string.Format(failureFormat, DisplayName), result.Exception);
            }
        }

        #endregion

        #region Diagnostics

        public override void EnableDiagnostics()
        {
            // The flag is set before the pollers start, so values they deliver are marked as
            // diagnostic by DeviceProperty.UpdateValue through the container's
            // IsDiagnosticsEnabled.
            IsDiagnosticsEnabled = true;
            EnablePollers();
            RaiseDiagnosticsEnabled();
        }

        /// <summary>Stops the pollers; when they take longer than the timeout the module is told.</summary>
        public override void DisableDiagnostics()
        {
            // The measured time covers stopping the pollers and raising the event. Example: 6200
            // ms against the default 5000 calls HandleDiagnosticDisableTimeout after everything
            // has already finished.
            var timer = Stopwatch.StartNew();
            DisablePollers();
            IsDiagnosticsEnabled = false;
            RaiseDiagnosticsDisabled();
            if (timer.ElapsedMilliseconds > DiagnosticDisableTimeout)
            {
                HandleDiagnosticDisableTimeout();
            }
        }

        /// <summary>
        /// Subclasses override this to react to a slow stop; the default only logs.
        /// </summary>
        protected virtual void HandleDiagnosticDisableTimeout()
        {
            Logger.Warn($"Disabling diagnostics of {DisplayName} took longer than {DiagnosticDisableTimeout} ms");
        }

        protected internal virtual void EnablePollers()
        {
            foreach (var poller in GetDiagnosticPollers())
            {
                poller.Enable();
            }
        }

        protected internal virtual void DisablePollers()
        {
            foreach (var poller in GetDiagnosticPollers())
            {
                poller.Disable();
            }
        }

        /// <summary>
        /// Returns 0 when the property is missing, has no poller, or its poller is not a
        /// CommandDevicePropertyPoller.
        /// </summary>
        protected int GetDiagnosticPollingThrottle(string propertyName)
        {
            return (GetProperty(propertyName)?.Poller as CommandDevicePropertyPoller)?.Throttle ?? 0;
        }

        /// <summary>
        /// In those same cases the throttle is silently left unset.
        /// </summary>
        protected void SetDiagnosticPollingThrottle(string propertyName, int throttle)
        {
            if (GetProperty(propertyName)?.Poller is CommandDevicePropertyPoller poller)
            {
                poller.Throttle = throttle;
            }
        }

        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Disposing only stops the pollers; registered commands and IsEnabled stay as they
            // are.
            if (disposing)
            {
                DisablePollers();
            }
        }

        public override string ToString() => DisplayName ?? GetType().Name;
    }
}
