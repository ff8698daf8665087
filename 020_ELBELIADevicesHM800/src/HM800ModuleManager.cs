using System.Reflection;
using System.Threading;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Modules;
using System.Diagnostics;
using ELBELIA.Devices.Actuators;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using ELBELIA.Devices.Scripting;
using System.Globalization;
using System.Text;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using ELBELIA.Devices.Properties;
using Resources = ELBELIA.Devices.HM800.Properties.Resources;

namespace ELBELIA.Devices.HM800
{
	/// <summary>
	/// Centralizes all the responsibilities of managing the various modules that go into an HM800 device implementation.
	/// </summary>
	public class HM800ModuleManager : IHM800ModuleManager
	{
		private const int DefaultModulePingTimeout = 1500;
		private const int DefaultModuleResetTimeout = 3000;
		private const int MinimumModulePingTimeout = 500;
		private const int MaximumModulePingTimeout = 10000;
		private const byte RemoteACommandId = 126;
		private const byte RetrieveBuildInfoCommandId = 3;

		private readonly IManagedHM800Modules<PlotCollector> _moduleDevice;
		private readonly IDeviceLogger _logger;
		private readonly HM800ModuleBuilder _moduleBuilder;
		private readonly object _lock = new object();
		private readonly List<HM800Module> _ignoreMissing = new List<HM800Module>();
		private int _modulePingTimeout;
		private MultiModuleFirmwareUpdater _multiUpdater;
		private DateTime _lastCommandFailure;

		/// <summary>
		/// Initializes a new instance of the <see cref="HM800ModuleManager"/> class.
		/// </summary>
		/// <param name="moduleDevice"></param>
		/// <param name="moduleBuilder"></param>
		/// <param name="logger"></param>
		public HM800ModuleManager(IManagedHM800Modules<PlotCollector> moduleDevice, HM800ModuleBuilder moduleBuilder, IDeviceLogger logger)
		{
			_moduleDevice = moduleDevice;
			_moduleBuilder = moduleBuilder;
			_logger = logger;
			ModulePingTimeout = DefaultModulePingTimeout;
			ModuleResetTimeout = DefaultModuleResetTimeout;

			MessageProvider.ErrorOccurred += WhenMessageProviderErrorOccurs;
			MessageProvider.Disconnected += WhenMessageProviderDisconnects;
			MessageProvider.Connected += WhenMessageProviderConnects;
			Dispatcher.FatalModuleError += WhenFatalModuleErrorOccurs;
			Dispatcher.UnsolicitedReplyReceived += WhenUnsolicitedReplyIsReceived;
			Dispatcher.Error += WhenDispatcherErrorOccurs;
		}

		private void WhenDispatcherErrorOccurs(object sender, ErrorEventArgs e)
		{
			RaiseErrorOccurred(e);
		}

		private void RaiseErrorOccurred(ErrorEventArgs error)
		{
            Device.RaiseErrorOccurred(error);
		}

		/// <summary>
		/// Gets the dispatcher that handles message coming back from the physical components that make up the device.
		/// </summary>
		public ModuleReplyDispatcher Dispatcher {
			get { return _moduleBuilder.ReplyDispatcher; }
		}

		/// <summary>
		/// Gets the communication component that handles reading and writing data from the I/O system.
		/// </summary>
		public IModuleMessageProvider MessageProvider {
			get { return _moduleBuilder.MessageProvider; }
		}

		/// <summary>
		/// Gets the logger.
		/// </summary>
		public IDeviceLogger Logger {
			get { return _logger; }
		}

		/// <summary>
		/// Gets the module device.
		/// </summary>
		public IManagedHM800Modules<PlotCollector> ModuleDevice {
			get { return _moduleDevice; }
		}

		/// <summary>
		/// Gets the device.
		/// </summary>
		public PlotCollector Device {
			get { return _moduleDevice.Device; }
		}

		/// <summary>
		/// Gets or sets the milliseconds to wait for most commands to connected modules to reply.
		/// </summary>
		public int ModulePingTimeout {
			get { return _modulePingTimeout; }
			set { SetModulePingTimeout(value); }
		}

		/// <summary>
		/// Gets or sets the module reset timeout in milliseconds.
		/// </summary>
		public int ModuleResetTimeout { get; set; }

		/// <summary>
		/// Gets the module builder.
		/// </summary>
		public HM800ModuleBuilder ModuleBuilder { get { return _moduleBuilder; } }

		/// <summary>
		/// Gets a value indicating if the modules are actively updating their firmware.
		/// </summary>
		public virtual bool IsFirmwareUpdating {
			get { return _multiUpdater != null; }
		}

		/// <summary>
		/// Used by tests to skip post processing of the firmware installation.  Validating firmware versions and restoring the device.
		/// </summary>
		protected internal bool SkipFirmwarePostInstall { get; set; }

		/// <summary>
		/// Gets or sets a value indicating if the device should ignore unexpected module resets.  This should only be used if
		/// the module communicates with external hardware that resets it.
		/// </summary>
		public bool IgnoreUnexpectedModuleReset { get; set; }

		/// <summary>
		/// Gets or sets a value indicating if the device should skip performing initialization after enabling the device.
		/// </summary>
		public bool SkipInitialization { get; set; }

		/// <summary>
		/// Gets or sets a value indicating if the device should skip validating the module after enabling the device.
		/// </summary>
		public bool SkipModuleValidation { get; set; }

		/// <summary>
		/// Gets or sets the firmware root.
		/// </summary>
		public string FirmwareRoot { get; set; }

		/// <summary>
		/// Called when an unsolicited reply is received on the bus.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="T:ELBELIA.Devices.HM800.Modules.UnsolicitedReplyEventArgs"/> instance containing the event data.</param>
		protected virtual void WhenUnsolicitedReplyIsReceived(object sender, UnsolicitedReplyEventArgs e)
		{
			// The remote command starts a cycle, and on a grain gage also acts as an Enter press;
			// it is then marked handled.
			switch (e.CommandId) {
				case RemoteACommandId:
					Device.RaiseCycleRequested();

					var grainGage = Device as HMGrainGage;
					if (grainGage != null) {
						grainGage.RaiseRemoteEnterPressed();
					}
					e.Handled = true;
					break;
			}
		}

		/// <summary>
		/// The value is clamped to the range 500 to 10000 ms; for example 200 becomes 500 and 20000
		/// becomes 10000.
		/// </summary>
		private void SetModulePingTimeout(int value)
		{
			if (value < MinimumModulePingTimeout) {
				_modulePingTimeout = MinimumModulePingTimeout;
				return;
			}

			if (value > MaximumModulePingTimeout) {
				_modulePingTimeout = MaximumModulePingTimeout;
				return;
			}

			_modulePingTimeout = value;
		}

		/// <summary>
		///     Specifics that a module does not have to exist.  This should only be
		///     used for special cases where hardware may or may not exist depending on the configuration.
		/// </summary>
		/// <param name="module"></param>
		public void IgnoreMissingModule(HM800Module module)
		{
			if (!_ignoreMissing.Contains(module))
				_ignoreMissing.Add(module);
		}

		/// <summary>
		///     Required modules must exist on the system in order for the plot device to function.
		/// </summary>
		/// <param name="module">The module.</param>
		protected void RequireModule(HM800Module module)
		{
			if (_ignoreMissing.Contains(module))
				_ignoreMissing.Remove(module);
		}

		/// <summary>
		/// Attaches the actuator module.
		/// </summary>
		/// <param name="actuatorModule">The actuator module.</param>
		public void AttachActuatorModule(ActuatorModule actuatorModule)
		{
			actuatorModule.Actuator1.LimitSwitchTimedOut += WhenLimitSwitchTimesOut;
			actuatorModule.Actuator2.LimitSwitchTimedOut += WhenLimitSwitchTimesOut;
			actuatorModule.Actuator3.LimitSwitchTimedOut += WhenLimitSwitchTimesOut;
			actuatorModule.Actuator4.LimitSwitchTimedOut += WhenLimitSwitchTimesOut;
			AttachModule(actuatorModule);
		}

		/// <summary>
		/// Detaches the actuator module.
		/// </summary>
		/// <param name="actuatorModule">The actuator module.</param>
		public void DetatchActuatorModule(ActuatorModule actuatorModule)
		{
			actuatorModule.Actuator1.LimitSwitchTimedOut -= WhenLimitSwitchTimesOut;
			actuatorModule.Actuator2.LimitSwitchTimedOut -= WhenLimitSwitchTimesOut;
			actuatorModule.Actuator3.LimitSwitchTimedOut -= WhenLimitSwitchTimesOut;
			actuatorModule.Actuator4.LimitSwitchTimedOut -= WhenLimitSwitchTimesOut;
			DetatchModule(actuatorModule);
			Dispatcher.UnregisterModule(actuatorModule,actuatorModule.CommandExecutor);
		}

		private void WhenLimitSwitchTimesOut(object sender, LimitSwitchTimedOutEventArgs e)
		{
			string message;
			if (e.ActuationType == ActuationType.Interval) {
				message = string.Format(CultureInfo.InvariantCulture, Resource.HM800Device_WhenLimitSwitchTimesOut_The_limit_switch_on_actuator__0____1___timed_out_, string.Empty, e.ActuatorName);
			} else {
				message = string.Format(CultureInfo.InvariantCulture, Resource.HM800Device_WhenLimitSwitchTimesOut_The_limit_switch_on_actuator__0____1___timed_out_while__2__, string.Empty, e.ActuatorName, e.ActuationType == ActuationType.Open ? "opening" : "closing");
			}
			
			Logger.Info(message);
			RaiseWarningOccurred(new WarningEventArgs(message));
		}

		private void RaiseWarningOccurred(WarningEventArgs e)
		{
            Device.RaiseWarningOccurred(e);
		}

		/// <summary>
		/// Attaches the module.
		/// </summary>
		/// <param name="module">The module.</param>
		public void AttachModule(HM800Module module)
		{
			module.CommandFailed += WhenModuleCommandFails;
			module.ResetUnexpectedly += WhenModuleUnexpectedlyResets;
		}
        
		/// <summary>
		/// Detatches the module.
		/// </summary>
		/// <param name="module">The module.</param>
		public void DetatchModule(HM800Module module)
		{
			if(module==null) {
				Logger.Warn("Failed to detatch NULL module");
				return;
			}
			module.CommandFailed -= WhenModuleCommandFails;
			module.ResetUnexpectedly -= WhenModuleUnexpectedlyResets;
		}

		/// <summary>
		///     Called when a module attached with <see cref="AttachModule" /> has a command failure.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ELBELIA.Devices.HM800.ErrorEventArgs" /> instance containing the event data.</param>
		protected virtual void WhenModuleCommandFails(object sender, ErrorEventArgs e)
		{
			// During a cycle or script, a command failure becomes a device error; when idle it is
			// only logged, and a visible warning appears at most once every 5 seconds and only in
			// dev or alpha builds.
			if (this.Device.IsCycling || this.Device.ScriptRunner.HasRunningScript) {
				RaiseErrorOccurred(e);
			} else {
				Logger.WarnFormatted("Command from {0} failed because '{2}': {1}", sender, e.Exception, e.Message);
				if ((DateTime.Now - _lastCommandFailure).TotalSeconds > 5) {
					_lastCommandFailure = DateTime.Now;
					var module = sender as HM800Module;
					var message = module != null
						? string.Format(Resources.HM800Device_WhenModuleCommandFails_A_command_failed_to_the__0___See_error_log_for_more_details, module.DisplayName)
						: e.Message;
					// This reads the informational version attribute, and First throws if the
					// assembly does not carry one.
					var assemblyVersion = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false).Cast<AssemblyInformationalVersionAttribute>().First().InformationalVersion;
					if (assemblyVersion.Contains("dev") || assemblyVersion.Contains("alpha")) {
						if (assemblyVersion.Contains("dev")) {
							message = e.Message;
						}
						RaiseWarningOccurred(new WarningEventArgs(message));
					}
				}
			}

			// An aborting failure during a cycle stops the script runner and collection and clears
			// pending commands so no further steps run against a broken module.
			if (e.Abort && this.Device.IsCycling) {
				this.Device.IsCycling = false;
				this.Device.ScriptRunner.Suspend();
				this.Device.StopCollection();
				Dispatcher.ResetCommands();
			}
		}

		/// <summary>
		///     Called when a module level detect trips.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="LevelDetectEventArgs" /> instance containing the event data.</param>
		protected virtual void WhenLevelDetectTrips(object sender, LevelDetectEventArgs e)
		{
			if (!this.Device.CollectionEnabled || this.Device.CollectionMode != CollectionMode.Level)
				return;


			// With two observers, a trip on either side starts a cycle for both observers, and the
			// trigger is not re-enabled here.
			if (this.Device.TotalObservers == 2) {
				if (e.LeftTriggered || e.RightTriggered) {
					this.Device.QueueScript(CycleScriptType.CycleStart, 1);
					Logger.Info(string.Format("Queuing script for observer {0}.",1));
					this.Device.QueueScript(CycleScriptType.CycleStart, 2);
					Logger.Info(string.Format("Queuing script for observer {0}.", 2));
				}
			}
			else {
				// With any other observer count both sides queue observer 1, and only when no
				// CycleStart for observer 1 is already running or queued, so a double trip yields
				// one cycle.
				if (e.LeftTriggered && !this.Device.ScriptRunner.HasRunningOrQueuedCycleScript(CycleScriptType.CycleStart, 1)) {
					this.Device.QueueScript(CycleScriptType.CycleStart, 1);
					Logger.Info(string.Format("Queuing script for observer {0}.", 1));
				}
				if (e.RightTriggered && !this.Device.ScriptRunner.HasRunningOrQueuedCycleScript(CycleScriptType.CycleStart, 1)) {
					this.Device.QueueScript(CycleScriptType.CycleStart, 1);
					Logger.Info(string.Format("Queuing script for observer {0}.", 1));
				}

				// The level trigger re-arms 500 ms after the trip.
				e.ReenableTrigger = true;
				e.ReenableDelay = 500;
			}
		}

		/// <summary>
		/// Attaches the analog module.
		/// </summary>
		/// <param name="analogModule">The analog module.</param>
		public void AttachAnalogModule(AnalogModule analogModule)
		{
			analogModule.LevelDetectTripped += WhenLevelDetectTrips;
			analogModule.ClearDelayTriggered += WhenClearDelayTriggers;
			analogModule.TareWarning += WhenTareWarningOccurs;
			AttachModule(analogModule);
		}

		/// <summary>
		/// Called when the module triggers the clear delay event.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		protected virtual void WhenClearDelayTriggers(object sender, EventArgs e)
		{
			// The flush counter is reset and then rebuilt under the device lock, so it equals the
			// number of CycleEnd scripts that were actually queued.
			lock (this.Device.Locker) {
				var device = this.Device as HM800Device;
				if (device != null) {
					device.FlushesRemaining = 0;
				}

				for (var observerIndex=1; observerIndex <= Device.TotalObservers; observerIndex++) {
					var isQueued = Device.QueueScript(CycleScriptType.CycleEnd, observerIndex);
					if (isQueued && device != null) {
						device.FlushesRemaining++;
					}
				}
			}
		}

		/// <summary>
		/// Called when tare warning occurs.
		/// </summary>
		/// <param name="sender">The module that triggered the tare warning.</param>
		/// <param name="e">The <see cref="TareWarningEventArgs"/> instance containing the event data.</param>
		protected void WhenTareWarningOccurs(object sender, TareWarningEventArgs e)
		{
			var moduleName = string.Empty;
			var module = sender as HM800Module;
			if (module != null) {
				moduleName = module.ModuleName;
			}

			var msg = string.Format(CultureInfo.CurrentCulture, Resource.HM800Device_WhenTareWarningOccurs__0___1__is_out_of_tare___2___,
				moduleName, e.DeviceProperty.DisplayName.ToLower(CultureInfo.CurrentCulture), e.TareValue.ToString("0.###", CultureInfo.CurrentCulture)).Trim();
			Logger.Info(msg);

			RaiseTareWarning(e);
		}

		private void RaiseTareWarning(TareWarningEventArgs e)
		{
			var grainGage = Device as HMGrainGage;
			if (grainGage != null) {
				grainGage.RaiseTareWarning(e);
			}
		}

		/// <summary>
		/// Attaches the front panel module.
		/// </summary>
		/// <param name="consoleModule">The console module.</param>
		public void AttachFrontPanelModule(ConsoleModule consoleModule)
		{
			consoleModule.PrintError += WhenPrintErrorOccurs;
			consoleModule.AutoManualModeChanged += WhenAutoManualModeChanges;
			AttachModule(consoleModule);
		}

		private void WhenAutoManualModeChanges(object sender, EventArgs e)
		{
			Device.CollectionHaltedMessage = Resource.SwitchTheConsoleBackToAutoModeToProceedWithHarvest;
			var consoleModule = Device.DeviceModules.OfType<ConsoleModule>().FirstOrDefault();
			if (consoleModule != null) {
				Device.IsCollectionHalted = consoleModule.AutoManualMode == AutoManualMode.Manual;
				Device.RaiseIsCollectionHaltedChanged();
			}
		}

		private void WhenPrintErrorOccurs(object sender, PrintErrorEventArgs e)
		{
			RaisePrintError(e);
		}

		private void RaisePrintError(PrintErrorEventArgs e)
		{
			var grainGage = Device as HMGrainGage;
			if (grainGage != null) {
				grainGage.RaisePrintError(e);
			}
		}

		/// <summary>
		/// Occurs when [firmware update completed].
		/// </summary>
		public event EventHandler FirmwareUpdateCompleted;

		/// <summary>
		/// Occurs when [firmware update starting].
		/// </summary>
		public event EventHandler<CancelEventArgs> FirmwareUpdateStarting;

		/// <summary>
		/// Occurs when [firmware updating].
		/// </summary>
		public event EventHandler<FirmwareUpdatingEventArgs> FirmwareUpdating;

		/// <summary>
		/// Occurs when [message provider disconnecting].
		/// </summary>
		public event EventHandler<CancelEventArgs> MessageProviderDisconnecting;

		/// <summary>
		/// Validates the modules.
		/// </summary>
		protected virtual void ValidateModules()
		{
			// The communication failure is kept instead of thrown so firmware versions are still
			// checked; a firmware-update-required error takes priority, and otherwise the earlier
			// communication error is reported ahead of the later one.
			Exception communicationException = null;
			try {
				var modules = this.Device.DeviceModules.OfType<HM800Module>().ToList();
				var provider = this.MessageProvider as ICanCommunication;
				if(provider!=null && provider.ConnectedModules!=null) {
					var connectedIDs = provider.ConnectedModules.ToList();
					// A module is dropped from the reset only when it is both absent from the bus
					// and marked as allowed to be missing; a missing required module stays in the
					// list and causes a failure.
					foreach (var module in this.Device.DeviceModules.OfType<HM800Module>()) {
						if(!connectedIDs.Contains(module.Address) && _ignoreMissing.Contains(module)) {
							modules.Remove(module);
						}
					}

				}

				BulkModuleHelper.ResetAndValidateModuleCommunication(modules, _ignoreMissing, ModuleResetTimeout);
			} catch (Exception exception) {
				communicationException = exception;
				Logger.Error(exception.Message, exception);
			}
			try {
				ValidateFirmwareVersions();
			} catch (FirmwareUpdateRequiredException exception) {
				HandleEnableError(exception.Message, exception);
				return;
			} catch (Exception exception) {
				Logger.Error(exception.Message, exception);
				if (communicationException != null) {
					HandleEnableError(communicationException.Message, communicationException);
				}
				else {
					HandleEnableError(exception.Message, exception);	
				}
				return;
			}
			if (communicationException != null) {
				HandleEnableError(communicationException.Message, communicationException);
			}
			// CAN health is checked only on enabled modules and only after firmware validation has
			// passed.
			var enabledModules = new List<HM800Module>(this.Device.DeviceModules.OfType<HM800Module>().Where(m => m.IsEnabled));
			CheckModuleCanStatus(enabledModules);
		}

		private void CheckModuleCanStatus(IList<HM800Module> modules)
		{
			var errorReports = BulkModuleHelper.AggregateCommand(modules.Cast<HM800FirmwareModule>().ToArray(), m => m.RetrieveCanStatus(), ModulePingTimeout);
			foreach (HM800FirmwareModule failedModule in errorReports) {
				Logger.WarnFormatted("Failed to check CAN status on {0}", failedModule.ModuleName);
				RaiseWarningOccurred(new WarningEventArgs(string.Format(Resources.HM800Device_CheckModuleCanStatus_The__0__was_unable_to_check_CAN_Health_, failedModule.DisplayName)));
			}

			foreach (HM800Module module in modules) {
				// Only counts above the module's warning limit block enabling; counts that are
				// nonzero but below the limit are just logged further down.
				if (module.CanReceiveErrorsCount > module.CanErrorWarningLimit || module.CanTransmitErrorsCount > module.CanErrorWarningLimit) {
					var tx = module.CanTransmitErrorsCount;
					var rx = module.CanReceiveErrorsCount;
					Logger.WarnFormatted("Module {0} has CAN errors.  TX: {1} RX: {2}", module.ModuleName, tx, rx);

					try {
						// Counter checks in the dispatcher are suspended while the status is
						// polled repeatedly, and the finally block below turns them back on on
						// every exit path, including the early returns.
						Dispatcher.IgnoreCanErrorCounters = true;

						int totalErrors = module.CanTransmitErrorsCount + module.CanReceiveErrorsCount + 8;
						// The loop is capped at the combined TX and RX error count plus 8 status
						// reads; for example TX 20 and RX 5 allow up to 34 reads before giving up,
						// so a module whose counters never reach zero cannot hold enable forever.
						int retriesRemaining = 0;

						//  If we ever get this error we will continue to retrieve the status until all CAN errors are gone
						while (module.CanTransmitErrorsCount > 0 || module.CanReceiveErrorsCount > 0) {
							// A status read that gets no reply within the ping timeout fails
							// enabling at once, because the bus can no longer be trusted.
							bool success = module.RetrieveCanStatus().CommandWaitHandle.WaitOne(this.ModulePingTimeout);
							if (!success) {
								HandleEnableError(Resource.CANErrorConnectionFailure);
								return;
							}
							
							if (retriesRemaining > totalErrors) {
								break;
							}

							retriesRemaining += 1;
						}

						// Reaching the retry cap with errors still present is treated as a failed
						// enable, not as success.
						if ((module.CanTransmitErrorsCount + module.CanReceiveErrorsCount) > 0) {
							Logger.ErrorFormatted("Module {0} still had CAN errors.  Started with TX: {1} RX: {2}.  Ended with TX: {3} RX: {4}", module.ModuleName, tx, rx, module.CanTransmitErrorsCount, module.CanReceiveErrorsCount);
							HandleEnableError(Resource.CANErrorConnectionFailure);
							return;
						}
					}
					finally {
						Dispatcher.IgnoreCanErrorCounters = false;
					}
					
					Logger.InfoFormatted("Successfully reduced CAN errors on {0}", module.DisplayName);
				} else if(module.CanReceiveErrorsCount>0 || module.CanTransmitErrorsCount>0) {
					Logger.WarnFormatted("Module {0} has CAN errors.  TX: {1} RX: {2}", module.ModuleName, module.CanTransmitErrorsCount, module.CanReceiveErrorsCount);
				}
			}
		}

		/// <summary>
		/// Handles the enable error.
		/// </summary>
		/// <param name="errorMessage">The error message.</param>
		protected void HandleEnableError(string errorMessage)
		{
			HandleEnableError(errorMessage, null);
		}

		/// <summary>
		/// Handles the enable error.
		/// </summary>
		/// <param name="errorMessage">The error message.</param>
		/// <param name="innerException">The inner exception.</param>
		protected void HandleEnableError(string errorMessage, Exception innerException)
		{
			try {
				Disconnect();
			} catch (Exception exception) {
				Logger.Error(exception.Message, exception);
			}
			// This always throws, even when the disconnect succeeds, so callers never continue
			// past an enable error.
			throw new DeviceEnableException(errorMessage, innerException);
		}

		/// <summary>
		/// Enables the device instance.
		/// </summary>
		/// <returns>
		/// True if the device enabled successfully.
		/// </returns>
		public bool EnableDevice()
		{
			// The connection status starts as false here and validation establishes it; when
			// validation is skipped the modules are simply assumed connected.
			if (!SkipModuleValidation) {
				Dispatcher.SetModuleConnectionStatus(false);
				ValidateModules();
			} else {
				Dispatcher.SetModuleConnectionStatus(true);
			}

		    if (!SkipInitialization) {
				Initialize();
			}

			return true;
		}

		/// <summary>
		/// Initializes the modules.  When used in conjunction with EnableDevice this should only
		/// be called after a successful module validation.
		/// </summary>
		protected virtual void Initialize()
		{
			// Stale commands are cleared before the enable script runs so replies left over from
			// validation do not satisfy its commands.
			Dispatcher.ResetCommands();
			var scriptError = Device.RunDeviceScript(DeviceScriptType.Enable);
			if (scriptError != null) {
				HandleEnableError(scriptError.Message,scriptError);
			}
		}

		/// <summary>
		/// Validates the firmware versions and CAN bus status.
		/// </summary>
		protected virtual void ValidateFirmwareVersions()
		{
			_logger.Debug("Validating firmware versions");
			foreach (var installer in ModuleDevice.FirmwareInstallers) {
				installer.ValidateFirmwareVersionRequirement(_ignoreMissing.Cast<IDeviceModule>().ToList(), ModulePingTimeout);
			}
		}

		/// <summary>
		/// Updates the firmware.
		/// </summary>
		/// <param name="firmware">The firmware.</param>
		/// <param name="modules">The modules.</param>
		/// <exception cref="System.ArgumentException">Thrown if the list of modules is empty.</exception>
		/// <exception cref="ELBELIA.Devices.Firmware.IncompatibleFirmwareException">Thrown if the device cannot work with the firmware.</exception>
		public void UpdateFirmware(HM800Firmware firmware, params HM800Module[] modules)
		{
			if (firmware == null) {
				throw new ArgumentNullException("firmware");
			}

			// Every HM800 installer's version requirement must accept the firmware, and this is
			// checked before the module list is checked.
			if (ModuleDevice.FirmwareInstallers.OfType<HM800FirmwareInstaller>().Any(installer => !installer.VersionRequirement.IsSatisfiedBy(firmware.Version)))
			{
				throw new IncompatibleFirmwareException(Resources.HM800ModuleManager_UpdateFirmware_The_firmware_is_not_compatible_with_this_device_);
			}

			if (modules == null || modules.Length == 0) {
				throw new ArgumentException(Resource.HM800Device_UpdateFirmware_The_module_list_cannot_be_empty_, "modules");
			}

			// This assignment makes IsFirmwareUpdating true until CleanupFirmwareUpdater clears
			// it.
			_multiUpdater = new MultiModuleFirmwareUpdater(firmware, Logger, modules);
			_multiUpdater.FirmwareUpdating += WhenMultiFirmwareUpdateStatusChanges;
			Task.Factory.StartNew(() => ConnectAndStartFirmwareInstall(_multiUpdater), CultureInfo.CurrentUICulture);
		}

		private void RetrieveFirmwareVersions(bool ignoreModulesInBootloader)
		{
			var results = new Dictionary<DeviceModule, IDeviceCommandResult>();
			var modules =
				Dispatcher.Modules.OfType<HM800Module>()
				.Where(module => !ignoreModulesInBootloader || !module.InBootloader);
			try {
				//	We have to do this in a task because when the one tries to wait on a status plug,
				//	it will inform the user that a task was not used to start the task causing DeadLock.
				Task.Factory.StartNew(() =>
				{
					var waitHandles = new List<WaitHandle>();
					foreach (var module in modules) {
						module.ResetCommand(RetrieveBuildInfoCommandId);
						var result = module.RetrieveBuildInfo();
						results.Add(module, result);
						waitHandles.Add(result.CommandWaitHandle);
					}

					// If modules were queried but no handles were collected, the first result's
					// handle is waited on so the wait still happens.
					if (results.Count > 0 && waitHandles.Count == 0) {
						waitHandles.Add(results.First().Value.CommandWaitHandle);
					}

					if (waitHandles.Count > 0) {
						// The outcome of WaitAll is ignored; every result's CompletedSuccessfully
						// is read afterwards, so a timeout shows up as failed modules.
						WaitHandle.WaitAll(waitHandles.ToArray(), this.ModulePingTimeout);
					}
				}, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Wait();

				var failedModules = results.Where(result => !result.Value.CompletedSuccessfully).Select(result => result.Key).ToList();

				// Modules allowed to be missing never cause a communication failure.
				foreach (var ignoredModule in this._ignoreMissing) {
					if (failedModules.Contains(ignoredModule)) {
						failedModules.Remove(ignoredModule);
					}
				}
					
				if (failedModules.Count > 0) {
					string message;
					if (failedModules.Count == 1) {
						message = string.Format(CultureInfo.CurrentCulture, Resource.HM800Device_RetrieveFirmwareVersions_Failed_to_communicate_with_the__0__module_, failedModules[0].ModuleName);
					}
					else {
						var messageBuilder = new StringBuilder();
						messageBuilder.AppendLine(Resource.HM800Device_RetrieveFirmwareVersions_Failed_to_communicate_with_the_following_modules_);
						messageBuilder.AppendLine();
						foreach (var module in failedModules) {
							messageBuilder.Append(string.Format(CultureInfo.CurrentCulture,"{0}, ", module.ModuleName));
						}
						message = messageBuilder.ToString().Trim().Trim(',');
					}

					throw new ModuleCommunicationFailedException(message, failedModules.ToArray());
				}
			}
			finally {
				// This runs even when an exception is thrown: each module's availability follows
				// its own result, and every result is disposed.
				foreach (var result in results) {
					var module = result.Key as HM800Module;
					if (module != null) {
						module.ConnectionAvailable = result.Value.CompletedSuccessfully;
					}
					result.Value.Dispose();
				}
			}
		}

		/// <summary>
		/// This is the last recovery step after a reconnect check fails; any exception here ends in
		/// a full failure cleanup and a non-recoverable disable.
		/// </summary>
		private void SoftReset()
		{
			try {
				Logger.Error("Communication with the device failed. Performing a reset of the message provider to try and fix it.");
				Disconnect();
				MessageProvider.Enable(Dispatcher.ModuleAddresses);
				RetrieveFirmwareVersions(ignoreModulesInBootloader: false);
				Device.RaiseDeviceEnabled(new EnabledEventArgs(Device, true));
				HandleSuccessfulReconnect();
				Logger.Info("Communication with the device restored.");
			} catch (Exception exception) {
				Logger.Error(exception);
				CleanupAfterFailure(Resource.HM800_UnableToRestoreConnection, exception);
			}
		}

		/// <summary>
		/// Called after a module reconnect is confirmed to have been a success.  This allows
		/// any last minute resetting to be done.
		/// </summary>
		protected virtual void HandleSuccessfulReconnect()
		{
			if (this.Device.CollectionEnabled && this.Device.CollectionMode == CollectionMode.Level) {
				this.Logger.Info(Resource.HM800Device_HandleSuccessfulReconnect_Reenabling_the_level_detect_on_a_reconnect_);
				foreach (var module in this.Device.DeviceModules.OfType<AnalogModule>()) {
					module.EnableLevelTrigger();
				}
			}
		}

		/// <summary>
		/// Makes the module manager disconnect from the CAN bus.
		/// </summary>
		public void Disconnect()
		{
            
			// A subscriber can cancel the disconnect, in which case neither the provider nor the
			// module state is touched.
			var args = new CancelEventArgs();
			RaiseMessageProviderDisconnecting(args);
			if (args.Cancel)
				return;

			try {
				if (MessageProvider != null)
					MessageProvider.Disable();
			} catch (Exception exception) {
				Logger.Error(exception.Message, exception);
			}

			// Even when the provider fails to disable, modules still stop their updates, drop
			// pending commands and are marked unavailable.
			foreach (var module in Dispatcher.Modules) {
				(module as IHM800Module)?.StopFirmwareUpdate();
				module.ResetCommands();
				module.ConnectionAvailable = false;
			}
			
		}

		/// <summary>
		/// Updates the firmware in the attached modules.
		/// </summary>
		/// <param name="firmwarePath">The firmware path that points to a .efw file.</param>
		/// <param name="modules">The connected modules that should be updated with the new firmware.</param>
		/// <exception cref="System.ArgumentNullException">Thrown if the firmware path is null or empty.</exception>
		/// <exception cref="System.IO.FileNotFoundException">Thrown if the firmware file does not exist.</exception>
		public virtual void UpdateFirmware(string firmwarePath, params HM800Module[] modules)
		{
			if(string.IsNullOrEmpty(firmwarePath)) {
				throw new ArgumentNullException("firmwarePath");
			}

			if(!File.Exists(firmwarePath)) {
				throw new FileNotFoundException(Resource.HM800Device_UpdateFirmware_The_specified_file_does_not_exist_);
			}

			var firmware = HM800Firmware.FromFile(firmwarePath);
			Logger.DebugFormatted("Starting firmware update with version {0} from file {1}.", firmware.Version, firmwarePath);
			UpdateFirmware(firmware, modules);
		}

		/// <summary>
		/// Called when message provider connects.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EnabledEventArgs"/> instance containing the event data.</param>
		protected virtual void WhenMessageProviderConnects(object sender, EnabledEventArgs e)
		{
			if (!e.IsReconnect) {
				return;
			}

			// The check runs on a long-running task so the connect event returns without waiting
			// on module replies.
			Task.Factory.StartNew(CheckConnectionAfterReconnect, TaskCreationOptions.LongRunning, CultureInfo.CurrentUICulture);
		}

		private void CheckConnectionAfterReconnect()
		{
			try {
				Logger.Info("Checking communication after a successful reconnect.");
				Dispatcher.ResetCommands();
				RetrieveFirmwareVersions(ignoreModulesInBootloader: false);
				Device.RaiseDeviceEnabled(new EnabledEventArgs(Device, true));
				HandleSuccessfulReconnect();
			} catch (ModuleCommunicationFailedException) {
				SoftReset();
			}
		}

		/// <summary>
		/// Called when the message provider disconnects.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="DisabledEventArgs"/> instance containing the event data.</param>
		protected virtual void WhenMessageProviderDisconnects(object sender, DisabledEventArgs e)
		{
			// Expected disconnects are ignored; only unexpected ones go on to a disable or a
			// firmware failure.
			if (!e.Unexpected) {
				return;
			}
			if(!e.Recovering) {
				if (Device.IsDiagnosticsEnabled) {
				  Device.RaiseDeviceDisabled(new DisabledEventArgs(this.Device, e.Reason,e.Unexpected,e.Recoverable){Recovering = e.Recovering});
				}
				Device.DisableDiagnostics();
			}

			// A disconnect during a firmware update is reported as an update failure followed by
			// failure cleanup instead of a plain disable.
			if (CleanupFirmwareUpdater()) {
				var exception = new FirmwareUpdateException(Resource.HM800Device_WhenMessageProviderDisconnects_The_device_lost_connection_during_the_update_);
				RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(exception));
				CleanupAfterFailure(Resource.HM800_UnableToRestoreConnection, exception);
			} else {
				Device.RaiseDeviceDisabled(new DisabledEventArgs(this.Device, e.Reason,e.Unexpected,e.Recoverable){Recovering = e.Recovering});
			}
		}

		/// <summary>
		/// Used when something has gone wrong and a recovery is not possible.
		/// </summary>
		/// <param name="message">
		/// The message that will be put into the exception of the device disable event.
		/// </param>
		/// <param name="exception">The exception that caused the need for failure cleanup.</param>
		protected void CleanupAfterFailure(string message, Exception exception)
		{
			try {
				Device.DisableDiagnostics();
				Device.ScriptRunner.Suspend();
				Dispatcher.ResetCommands();
			} catch (Exception exc) {
				Logger.Error("An error occurred while shutting down the script engine.", exc);
			}

			// Collection is stopped only when it is enabled, and cycling is cleared first.
			if (Device.CollectionEnabled) {
				try {
					Device.IsCycling = false;
					Device.StopCollection();
				} catch (Exception exc) {
					Logger.Error("An error occurred while stopping collection.", exc);
				}
			}
			
			// Disconnect comes before the disable event, which is raised with recoverable set to
			// false.
			Disconnect();
			Device.RaiseDeviceDisabled(new DisabledEventArgs(this.Device, message, true, false, exception));
		}

		/// <summary>
		/// Called when a module unexpectedly resets. Can either be because the reset pin is toggled
		/// or a fatal error causes the module to manually reset itself.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
		protected virtual void WhenModuleUnexpectedlyResets(object sender, EventArgs e)
		{
			// The lock serialises concurrent reset reports from several modules; resets are
			// ignored while the device is disabled, while firmware is updating, or when ignoring
			// them is turned on.
			lock (_lock) {
				if (!this.Device.IsEnabled || IsFirmwareUpdating || IgnoreUnexpectedModuleReset)
					return;

				var module = sender as HM800Module;
				if (module == null) {
					return;
				}
				var msg = string.Format(CultureInfo.CurrentCulture, Device.CollectionEnabled
																		? Resource.HM800_UnexpectedModuleResetDuringCollectionFormat
																		: Resource.HM800_UnexpectedModuleResetFormat, module.ModuleName);
				CleanupAfterFailure(msg, new HM800Exception(msg));
			}
		}

		/// <summary>
		/// Validates after firmware completes.
		/// </summary>
		protected void ValidateAfterFirmwareCompletes(bool raiseFirmwareUpdateError)
		{
			try {
				ValidateFirmwareVersions();
			} catch (Exception exc) {
				if (raiseFirmwareUpdateError) {
					RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(exc));
				}
				Disconnect();
				Device.RaiseDeviceDisabled(new DisabledEventArgs(Device, exc.Message, true, false));
			}
		}

		/// <summary>
		/// Connects and starts firmware install.
		/// </summary>
		/// <param name="updater">The updater.</param>
		protected void ConnectAndStartFirmwareInstall(IFirmwareUpdater updater)
		{
			try {
				var args = new CancelEventArgs();
				RaiseFirmwareUpdateStarting(args);
				if (args.Cancel) {
					throw new OperationCanceledException(Resources.HM800FirmwareDevice_ConnectAndStartFirmwareInstall_The_firmware_installation_was_cancelled_);
				}

				if (!this.MessageProvider.IsEnabled) {
					Logger.Debug("Enabling connection for firmware update. Skipping module validation.");
					Connect();
				}

				Logger.Debug("Starting the module firmware updater.");

				updater.StartUpdate();
			} catch (Exception e) {
				Logger.Error(e.Message, e);
				CleanupFirmwareUpdater();
				ValidateAfterFirmwareCompletes(false);
				RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(e));
			}
		}

		private void WhenMultiFirmwareUpdateStatusChanges(object sender, FirmwareUpdatingEventArgs e)
		{
			if (e.OverallStatus == FirmwareUpdateStatus.Failed || e.OverallStatus == FirmwareUpdateStatus.Complete) {
				// The final status is handled on a separate task, which releases the updater,
				// validates, disconnects, and then passes the status on.
				Task.Factory.StartNew(() =>
				{
					CleanupFirmwareUpdater();
					if (!SkipFirmwarePostInstall) {
						ValidateAfterFirmwareCompletes(e.OverallStatus == FirmwareUpdateStatus.Failed);
						Disconnect();
					}
					RaiseFirmwareUpdating(e);
				}, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default, CultureInfo.CurrentUICulture);
			} else {
				RaiseFirmwareUpdating(e);
			}
		}

		/// <summary>
		/// Returns true only when an update was in progress, which is how the disconnect handler
		/// tells an update failure apart from a plain disconnect.
		/// </summary>
		private bool CleanupFirmwareUpdater()
		{
			if (_multiUpdater != null) {
				_multiUpdater.FirmwareUpdating -= WhenMultiFirmwareUpdateStatusChanges;
				_multiUpdater.StopUpdate();
				_multiUpdater.Dispose();
				_multiUpdater = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Called when a fatal module error occurs.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="FatalModuleErrorEventArgs"/> instance containing the event data.</param>
		private void WhenFatalModuleErrorOccurs(object sender, FatalModuleErrorEventArgs e)
		{
			var msg = string.Format(CultureInfo.CurrentCulture, Device.CollectionEnabled ? Resource.HM800_UnexpectedModuleErrorDuringCollectionFormat : Resource.HM800_UnexpectedModuleErrorFormat, e.Module.ModuleName);
			CleanupAfterFailure(msg, new HM800Exception(msg, e.Exception));
		}

		private void RaiseMessageProviderDisconnecting(CancelEventArgs args)
		{
			if (MessageProviderDisconnecting != null)
				MessageProviderDisconnecting.Invoke(this, args);
		}

		private void WhenMessageProviderErrorOccurs(object sender, ExceptionEventArgs e)
		{
			Logger.Error(e.Message, e.Exception);
		}

		/// <summary>
		/// Raises the firmware update completed.
		/// </summary>
		protected virtual void RaiseFirmwareUpdateCompleted()
		{
			if (FirmwareUpdateCompleted != null) {
				FirmwareUpdateCompleted.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raises the firmware update starting.
		/// </summary>
		/// <param name="args">The args.</param>
		protected virtual void RaiseFirmwareUpdateStarting(CancelEventArgs args)
		{
			if (FirmwareUpdateStarting != null) {
				FirmwareUpdateStarting.Invoke(this, args);
			}
		}

		/// <summary>
		/// Raises the firmware updating.
		/// </summary>
		/// <param name="args">The args.</param>
		protected void RaiseFirmwareUpdating(FirmwareUpdatingEventArgs args)
		{
			if (FirmwareUpdating != null) {
				FirmwareUpdating.Invoke(this, args);
			}

			// Complete and Failed both count as finished, so FirmwareUpdateCompleted is raised for
			// failures too.
			if (args.OverallStatus == FirmwareUpdateStatus.Complete || args.OverallStatus == FirmwareUpdateStatus.Failed) {
				RaiseFirmwareUpdateCompleted();
			}
		}

		/// <summary>
		/// Disposes the module connection.
		/// </summary>
		public void Dispose()
		{
			if (Dispatcher != null) {
				Dispatcher.Dispose();
				Dispatcher.FatalModuleError -= WhenFatalModuleErrorOccurs;
				Dispatcher.UnsolicitedReplyReceived -= WhenUnsolicitedReplyIsReceived;
			}
		}

		/// <summary>
		/// Connects the message provider and resets all modules.
		/// </summary>
		public void Connect()
		{
			// Any running CANIO service process is killed with a 500 ms pause before the bus is
			// enabled.
			foreach (var process in Process.GetProcessesByName("ELBELIA.CANIO.Service")) {
				process.Kill();
				Logger.Warn("Found previously running CANIO service.  Killing the process before enabling device.");
				Thread.Sleep(500);
			}
			try {
				var provider = MessageProvider as ICanCommunication;
				if (provider != null) {
					provider.Enable();
				} else {
					MessageProvider.Enable(Dispatcher.ModuleAddresses);	
				}
				Dispatcher.ResetCommands();
			} catch (HM800MessageProviderException ex) {
				// Provider failures are rethrown as enable exceptions so callers deal with one
				// exception type.
				throw new DeviceEnableException(ex.Message, ex);
			}
		}
	}
}
