/*
 * Builds a grain gauge from a console module, an analog module and two actuator modules made by
 * one HM800ModuleBuilder, whose message provider and reply dispatcher the device uses. It wires
 * the modules' events to device handlers and exposes the modules to device scripts. Enabling
 * connects the provider, then optionally resets and validates every module (communication,
 * firmware version, CAN error counters), then runs the Enable script. Disabling and every fatal
 * failure go through Disconnect, which stops firmware updates and clears pending commands on each
 * dispatcher module. During collection, weight, moisture and test weight readings feed a lazily
 * created aggregator keyed by observer and cycle, while a set of (observer, cycle, source) keys
 * tells when a cycle has all its data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.Scripting;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Base of the HM800 grain gages: builds the console, analog and actuator modules of one gauge
    /// on one message provider, connects and validates them, and turns the analog module's weight,
    /// moisture and test weight readings into cycle data. The connection logic is the one of
    /// HM800ModuleManager.
    /// </summary>
    public abstract class HM800Device : HM800FirmwareDevice, IHM800Device, IManagedHM800Modules<PlotCollector>
    {
        /// <summary>
        /// These names are the keys used both to register the properties and to get or set their
        /// values, so renaming one changes the stored setting.
        /// </summary>
        public const string MinimumWeightThresholdPropertyName = "MinimumWeightThreshold";
        public const string CyclesPerPlotPropertyName = "CyclesPerPlot";
        public const string HaltOnTareWarningPropertyName = "HaltOnTareWarning";
        public const string HaltOnLimitSwitchTimeoutPropertyName = "HaltOnLimitSwitchTimeout";

        /// <summary>
        /// Observers are numbered from 1, as in the loop of WhenClearDelayTriggers.
        /// </summary>
        protected const int Observer1 = 1;

        /// <summary>
        /// An unsolicited reply with this id counts as a remote enter press (see
        /// WhenUnsolicitedReplyIsReceived).
        /// </summary>
        private const byte RemoteACommandId = 126;

        /// <summary>
        /// Passed to the base constructor as the firmware requirement, with 4.76 as the minimum
        /// version.
        /// </summary>
        private static readonly FirmwareVersionRequirement DefaultFirmwareRequirement =
            FirmwareVersionRequirement.ForMinimumVersion(new FirmwareVersion(new Version(4, 76)));

        /// <summary>
        /// Serializes the handling of unexpected module resets and clear-delay triggers.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Modules that may be absent without failing validation. ActuatorModule2 is added here in
        /// the constructor, and RequireModule takes a module back out.
        /// </summary>
        private readonly List<HM800Module> _ignoreMissing = new List<HM800Module>();
        /// <summary>
        /// Modules in the order they were added, without duplicates. DeviceModules and
        /// FindInfoByPropertyName read them in this order.
        /// </summary>
        private readonly List<DeviceModule> _modules = new List<DeviceModule>();
        /// <summary>
        /// Created on first access of GrainMeasurementAggregator and kept afterwards.
        /// </summary>
        private IGrainMeasurementAggregator _aggregator;
        /// <summary>
        /// Holds one entry per reading: which observer and cycle it came in for, and from which
        /// data source. HasRetrievedAllCycleData checks against it.
        /// </summary>
        private readonly HashSet<(int Observer, int Cycle, IDataSourceProperty Source)> _dataReceived = new HashSet<(int, int, IDataSourceProperty)>();

        protected HM800Device(DeviceScriptRunner scriptRunner, HM800ModuleBuilder moduleBuilder, IDeviceLogger logger)
            : base(scriptRunner, logger, DefaultFirmwareRequirement)
        {
            // A null builder throws before anything else, since every module, the message provider
            // and the dispatcher come from it.
            ModuleBuilder = moduleBuilder ?? throw new ArgumentNullException(nameof(moduleBuilder));
            SettingsRefreshTimeout = 5000;

            ConsoleModule = moduleBuilder.BuildConsoleModule();
            AnalogModule = moduleBuilder.BuildAnalogModule();
            ActuatorModule1 = moduleBuilder.BuildActuatorModule(1);
            ActuatorModule2 = moduleBuilder.BuildActuatorModule(2);
            // The second actuator module is optional by default; subclasses can call RequireModule
            // to make it mandatory.
            IgnoreMissingModule(ActuatorModule2);

            // Each module is attached, subscribing its events, before it is added to the module
            // list.
            AttachFrontPanelModule(ConsoleModule);
            AttachAnalogModule(AnalogModule);
            AttachActuatorModule(ActuatorModule1);
            AttachActuatorModule(ActuatorModule2);
            AddModule(ConsoleModule);
            AddModule(AnalogModule);
            AddModule(ActuatorModule1);
            AddModule(ActuatorModule2);

            RegisterProperty<double>(MinimumWeightThresholdPropertyName,
                new DevicePropertyMetadata(Resource.MinimumWeightThreshold, Resource.MinimumWeightThreshold_Description),
                new DevicePropertyValueMetadata(new DecimalPropertyValueValidator(0, 100, 2))).AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);
            RegisterProperty<bool>(HaltOnTareWarningPropertyName,
                new DevicePropertyMetadata(Resource.HaltOnTareWarning, Resource.HaltOnTareWarning_Description),
                new DevicePropertyValueMetadata(new BooleanValueFormatter())).AsSetting(ReservedPropertyGroupings.ErrorHandlingCategory);
            RegisterProperty<bool>(HaltOnLimitSwitchTimeoutPropertyName,
                new DevicePropertyMetadata(Resource.HaltOnLimitSwitchTimeout, Resource.HaltOnLimitSwitchTimeout_Description),
                new DevicePropertyValueMetadata(new BooleanValueFormatter())).AsSetting(ReservedPropertyGroupings.ErrorHandlingCategory);
            // GetProperty only works here because the property was registered just above. From
            // then on each value change is copied to AnalogModule.FailTareCommandOnWarning.
            GetProperty(HaltOnTareWarningPropertyName).ValueReceived += WhenHaltOnTareWarningValueChanges;

            // These are the builder's provider and dispatcher instances, so the handlers receive
            // the events of the modules built above.
            MessageProvider.ErrorOccurred += WhenMessageProviderErrorOccurs;
            MessageProvider.Disconnected += WhenMessageProviderDisconnects;
            MessageProvider.Connected += WhenMessageProviderConnects;
            Dispatcher.FatalModuleError += WhenFatalModuleErrorOccurs;
            Dispatcher.UnsolicitedReplyReceived += WhenUnsolicitedReplyIsReceived;
            Dispatcher.Error += WhenDispatcherErrorOccurs;

            ScriptRunner.AddVariable(new ScriptVariable("device", this));
            ScriptRunner.AddVariable(new ScriptVariable("logger", logger));
            ScriptRunner.AddVariable(new ScriptVariable("analog_module", AnalogModule));
            ScriptRunner.AddVariable(new ScriptVariable("console_module", ConsoleModule));
            // AddActuatorScriptVariables is virtual and runs from this constructor, so a subclass
            // override runs before the subclass constructor body has.
            AddActuatorScriptVariables();
            ScriptRunner.AddModulePath(PythonModuleRoot);
            ScriptRunner.LoadAssembly(typeof(HM800Device).Assembly);
        }

        #region Modules

        public HM800ModuleBuilder ModuleBuilder { get; }

        public AnalogModule AnalogModule { get; }

        public ActuatorModule ActuatorModule1 { get; }

        public ActuatorModule ActuatorModule2 { get; }

        public ConsoleModule ConsoleModule { get; }

        /// <summary>
        /// Read through the builder on every access rather than stored.
        /// </summary>
        public IModuleMessageProvider MessageProvider => ModuleBuilder.MessageProvider;

        public override ModuleReplyDispatcher Dispatcher => ModuleBuilder.ReplyDispatcher;

        /// <summary>
        /// Null when the provider is not an ICanCommunication.
        /// </summary>
        public override ICanCommunication CommunicationProvider => MessageProvider as ICanCommunication;

        public override bool IsCanPortOpen => MessageProvider.IsEnabled;

        /// <summary>
        /// Builds a new read-only copy on each access.
        /// </summary>
        public override System.Collections.ObjectModel.ReadOnlyCollection<IDeviceModule> DeviceModules =>
            _modules.Cast<IDeviceModule>().ToList().AsReadOnly();

        public PlotCollector Device => this;

        /// <summary>
        /// ActuatorModule2's actuators are included only while that module is enabled. A new list
        /// is built on each access.
        /// </summary>
        public virtual IList<IActuator> Actuators =>
            ActuatorModule1.Actuators.Concat(ActuatorModule2.IsEnabled ? ActuatorModule2.Actuators : Enumerable.Empty<IActuator>()).ToList();

        #endregion

        #region Settings and state

        public virtual string ImagePath => null;

        public virtual string CollectionVerbage => null;

        public virtual string CollectionImagePath => null;

        public string EmulatorDirectory { get; set; }

        public override bool SupportsEmulation => true;

        public int SettingsRefreshTimeout { get; set; }

        public bool IgnoreUnexpectedModuleReset { get; set; }

        public bool SkipInitialization { get; set; }

        public bool SkipModuleValidation { get; set; }

        public bool IsRealTimeDataRequested { get; set; }

        public bool IsGleanModeActive { get; protected set; }

        /// <summary>Whether strip cycles are started by the level detects' clear delay.</summary>
        protected bool UseLevelDetectsForStripMode { get; set; }

        public int FlushesRemaining { get; set; }

        public virtual int FlushesDuringStrip => 1;

        public virtual bool RepetitiveWeightSupported => false;

        public abstract TestWeightType TestWeightType { get; }

        public AutoManualMode AutoManualMode => ConsoleModule.AutoManualMode;

        public bool HaltOnTareWarning
        {
            get => GetPropertyValue<bool>(HaltOnTareWarningPropertyName);
            set => SetPropertyValue(HaltOnTareWarningPropertyName, value);
        }

        public bool HaltOnLimitSwitchTimeout
        {
            get => GetPropertyValue<bool>(HaltOnLimitSwitchTimeoutPropertyName);
            set => SetPropertyValue(HaltOnLimitSwitchTimeoutPropertyName, value);
        }

        public bool PrinterEnabled { get; set; }

        public double MinimumWeightThreshold
        {
            get => GetPropertyValue<double>(MinimumWeightThresholdPropertyName);
            set => SetPropertyValue(MinimumWeightThresholdPropertyName, value);
        }

        public virtual IDataSourceProperty WeightDataSource => AnalogModule.GetProperty(AnalogModule.WeightPropertyName) as IDataSourceProperty;

        public virtual IDataSourceProperty MoistureDataSource => AnalogModule.GetProperty(AnalogModule.MoisturePropertyName) as IDataSourceProperty;

        public virtual IDataSourceProperty TestWeightDataSource => AnalogModule.GetProperty(AnalogModule.GHMTestWeightPropertyName) as IDataSourceProperty;

        public bool WeightEnabled => WeightDataSource != null && WeightDataSource.IsEnabled;

        public bool MoistureEnabled => MoistureDataSource != null && MoistureDataSource.IsEnabled;

        public bool TestWeightEnabled => TestWeightDataSource != null && TestWeightDataSource.IsEnabled;

        public IMoistureCurveProvider MoistureCurveProvider => AnalogModule;

        public IMoistureCurveConfigurable MoistureCurveConfigurable { get; set; }

        /// <summary>
        /// Created once. Units come from whichever data sources exist at first access (null for a
        /// missing source), and MinimumWeightThreshold is read at that moment too. Later accesses
        /// return the cached instance.
        /// </summary>
        public IGrainMeasurementAggregator GrainMeasurementAggregator =>
            _aggregator ?? (_aggregator = GetGrainMeasurementAggregator(
                WeightDataSource?.DevicePropertyUnits, new Dictionary<string, IDeviceProperty>(),
                MoistureDataSource?.DevicePropertyUnits, new Dictionary<string, IDeviceProperty>(),
                TestWeightDataSource?.DevicePropertyUnits, new Dictionary<string, IDeviceProperty>()));

        /// <summary>
        /// The first module in DeviceModules order (console, analog, actuator 1, actuator 2) that
        /// has the property wins. The device's own property is used only when no module has one.
        /// </summary>
        public IDeviceProperty FindInfoByPropertyName(string propertyName, DevicePropertyGrouping grouping) =>
            DeviceModules.Select(m => m.GetProperty(propertyName)).FirstOrDefault(p => p != null) ?? GetProperty(propertyName);

        public event EventHandler SettingsChanged;

        public event EventHandler Tared;

        public event EventHandler GleanStarted;

        public event EventHandler GleanStopped;

        public event EventHandler<CancelEventArgs> MessageProviderDisconnecting;

        #endregion

        #region Enable and connect

        public void IgnoreMissingModule(HM800Module module)
        {
            // Adding a module that is already listed changes nothing.
            if (!_ignoreMissing.Contains(module))
                _ignoreMissing.Add(module);
        }

        protected void RequireModule(HM800Module module)
        {
            // Removing a module that is not listed changes nothing.
            _ignoreMissing.Remove(module);
        }

        protected override IList<IDeviceModule> GetModulesToIgnore() => _ignoreMissing.Cast<IDeviceModule>().ToList();

        /// <summary>
        /// A module in its bootloader is included even when it is not enabled, so it can still be
        /// updated.
        /// </summary>
        public override IList<HM800FirmwareModule> GetFirmwareUpdateableModules() =>
            DeviceModules.OfType<HM800FirmwareModule>().Where(m => m.IsEnabled || m.InBootloader).ToList();

        /// <summary>
        /// With validation, the dispatcher first marks the modules as not connected and
        /// ValidateModules decides. Without it, they are marked connected at once.
        /// </summary>
        protected override bool EnableDevice()
        {
            Connect();
            if (!SkipModuleValidation)
            {
                Dispatcher.SetModuleConnectionStatus(false);
                ValidateModules();
            }
            else
            {
                Dispatcher.SetModuleConnectionStatus(true);
            }

            // Initialization runs whether or not validation was skipped.
            if (!SkipInitialization)
            {
                Initialize();
            }

            return true;
        }

        protected override void DisableDevice()
        {
            base.DisableDevice();
            Disconnect();
        }

        protected override void Connect()
        {
            var provider = MessageProvider as ICanCommunication;
            if (provider != null)
            {
                // Emulator settings are applied before Enable. An empty EmulatorDirectory leaves
                // the provider's own directory in place.
                provider.EnableEmulator = EnableEmulator;
                if (!string.IsNullOrEmpty(EmulatorDirectory))
                    provider.EmulatorDirectory = EmulatorDirectory;
            }

            try
            {
                // A provider that is not an ICanCommunication is enabled with the dispatcher's
                // module addresses instead.
                if (provider != null)
                    provider.Enable();
                else
                    MessageProvider.Enable(Dispatcher.ModuleAddresses);
                // Pending commands are cleared after enabling so no stale command waits on the new
                // connection.
                Dispatcher.ResetCommands();
            }
            catch (HM800MessageProviderException ex)
            {
                // Only HM800MessageProviderException is wrapped as a DeviceEnableException; other
                // exceptions propagate as they are.
                throw new DeviceEnableException(ex.Message, ex);
            }
        }

        protected override void Disconnect()
        {
            // Any Disconnecting handler can set Cancel, and then nothing is disabled or reset.
            var args = new CancelEventArgs();
            MessageProviderDisconnecting?.Invoke(this, args);
            if (args.Cancel)
                return;

            try
            {
                // Errors from disabling are only logged, so the module cleanup below still runs.
                MessageProvider?.Disable();
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
            }

            // Every dispatcher module has any firmware update stopped, its pending commands
            // cleared, and its connection marked unavailable.
            foreach (var module in Dispatcher.Modules)
            {
                (module as IHM800Module)?.StopFirmwareUpdate();
                module.ResetCommands();
                module.ConnectionAvailable = false;
            }
        }

        /// <summary>Resets and pings every module, checks their firmware and their CAN error counters.</summary>
        protected virtual void ValidateModules()
        {
            Exception communicationException = null;
            try
            {
                var modules = DeviceModules.OfType<HM800Module>().ToList();
                // Null when there is no CAN communication provider or it reports no connected
                // list. In that case no module is dropped.
                var connected = CommunicationProvider?.ConnectedModules?.ToList();
                if (connected != null)
                    modules.RemoveAll(m => !connected.Contains(m.Address) && _ignoreMissing.Contains(m));

                BulkModuleHelper.ResetAndValidateModuleCommunication(modules, _ignoreMissing, ModuleResetTimeout);
            }
            catch (Exception exception)
            {
                // A communication failure is recorded but does not stop the firmware check.
                communicationException = exception;
                Logger.Error(exception.Message, exception);
            }

            try
            {
                ValidateFirmwareVersions();
            }
            catch (FirmwareUpdateRequiredException exception)
            {
                // A required firmware update is reported with its own message, and the CAN check
                // is skipped.
                HandleEnableError(exception.Message, exception);
                return;
            }
            catch (Exception exception)
            {
                Logger.Error(exception.Message, exception);
                // Any earlier communication error is reported in place of the firmware error.
                var error = communicationException ?? exception;
                HandleEnableError(error.Message, error);
                return;
            }

            // Only enabled modules are checked, and only after the firmware check did not throw.
            CheckModuleCanStatus(DeviceModules.OfType<HM800Module>().Where(m => m.IsEnabled).ToList());
        }

        private void CheckModuleCanStatus(IList<HM800Module> modules)
        {
            // Modules that fail this first bulk status request only raise warnings; they are not
            // treated as enable errors.
            var failed = BulkModuleHelper.AggregateCommand(modules.Cast<HM800FirmwareModule>().ToArray(), m => m.RetrieveCanStatus(), ModulePingTimeout);
            foreach (HM800FirmwareModule failedModule in failed)
            {
                Logger.WarnFormatted("Failed to check CAN status on {0}", failedModule.ModuleName);
                RaiseWarningOccurred(new WarningEventArgs(string.Format(HM800.Properties.Resources.HM800Device_CheckModuleCanStatus_The__0__was_unable_to_check_CAN_Health_, failedModule.DisplayName)));
            }

            foreach (var module in modules)
            {
                // A module passes when both counters are at or below its warning limit.
                if (module.CanReceiveErrorsCount <= module.CanErrorWarningLimit && module.CanTransmitErrorsCount <= module.CanErrorWarningLimit)
                    continue;

                Logger.WarnFormatted("Module {0} has CAN errors.  TX: {1} RX: {2}", module.ModuleName, module.CanTransmitErrorsCount, module.CanReceiveErrorsCount);
                try
                {
                    // The dispatcher ignores error counters while polling; the finally block
                    // restores this on every exit path, including the returns.
                    Dispatcher.IgnoreCanErrorCounters = true;
                    // Sets the retry budget. Example: TX 3 and RX 2 give 13; retries is compared
                    // before it is incremented, so the loop breaks on the 15th poll at the latest.
                    var totalErrors = module.CanTransmitErrorsCount + module.CanReceiveErrorsCount + 8;
                    var retries = 0;
                    // Relies on each status reply updating the module's counters, polling until
                    // both counters read zero.
                    while (module.CanTransmitErrorsCount > 0 || module.CanReceiveErrorsCount > 0)
                    {
                        // A poll with no reply within ModulePingTimeout ends validation with a
                        // connection error.
                        if (!module.RetrieveCanStatus().CommandWaitHandle.WaitOne(ModulePingTimeout))
                        {
                            HandleEnableError(Resource.CANErrorConnectionFailure, null);
                            return;
                        }

                        if (retries++ > totalErrors)
                            break;
                    }

                    // Counters that are still non-zero after the budget is used up are also an
                    // enable error.
                    if (module.CanTransmitErrorsCount + module.CanReceiveErrorsCount > 0)
                    {
                        HandleEnableError(Resource.CANErrorConnectionFailure, null);
                        return;
                    }
                }
                finally
                {
                    Dispatcher.IgnoreCanErrorCounters = false;
                }
            }
        }

        /// <summary>Runs the Enable script after the modules are validated.</summary>
        protected virtual void Initialize()
        {
            // Pending commands are cleared before the Enable script runs, so the script starts
            // with none queued.
            Dispatcher.ResetCommands();
            var scriptError = RunDeviceScript(DeviceScriptType.Enable);
            if (scriptError != null)
            {
                HandleEnableError(scriptError.Message, scriptError);
            }
        }

        protected virtual void HandleSuccessfulReconnect()
        {
            // Level triggers are re-enabled on every analog module, but only while collection is
            // enabled in Level mode.
            if (CollectionEnabled && CollectionMode == CollectionMode.Level)
            {
                Logger.Info(Resource.HM800Device_HandleSuccessfulReconnect_Reenabling_the_level_detect_on_a_reconnect_);
                foreach (var module in DeviceModules.OfType<AnalogModule>())
                {
                    module.EnableLevelTrigger();
                }
            }
        }

        #endregion

        #region Module events

        public void AttachModule(HM800Module module)
        {
            module.CommandFailed += WhenModuleCommandFails;
            module.ResetUnexpectedly += WhenModuleUnexpectedlyResets;
        }

        public void DetatchModule(HM800Module module)
        {
            // A null module is ignored.
            if (module == null)
                return;
            module.CommandFailed -= WhenModuleCommandFails;
            module.ResetUnexpectedly -= WhenModuleUnexpectedlyResets;
        }

        public void AttachActuatorModule(ActuatorModule actuatorModule)
        {
            // All four actuators of the module report limit switch timeouts to the same handler.
            actuatorModule.Actuator1.LimitSwitchTimedOut += WhenLimitSwitchTimesOut;
            actuatorModule.Actuator2.LimitSwitchTimedOut += WhenLimitSwitchTimesOut;
            actuatorModule.Actuator3.LimitSwitchTimedOut += WhenLimitSwitchTimesOut;
            actuatorModule.Actuator4.LimitSwitchTimedOut += WhenLimitSwitchTimesOut;
            AttachModule(actuatorModule);
        }

        public void AttachAnalogModule(AnalogModule analogModule)
        {
            analogModule.LevelDetectTripped += WhenLevelDetectTrips;
            analogModule.ClearDelayTriggered += WhenClearDelayTriggers;
            analogModule.TareWarning += WhenTareWarningOccurs;
            AttachModule(analogModule);
        }

        public void AttachFrontPanelModule(ConsoleModule consoleModule)
        {
            consoleModule.PrintError += (sender, e) => RaisePrintError(e);
            consoleModule.AutoManualModeChanged += WhenAutoManualModeChanges;
            AttachModule(consoleModule);
        }

        protected override void AddModule(DeviceModule deviceModule)
        {
            base.AddModule(deviceModule);
            // Keeps _modules free of duplicates even if the base class accepts the same module
            // twice.
            if (!_modules.Contains(deviceModule))
                _modules.Add(deviceModule);
        }

        protected override void RemoveModule(DeviceModule deviceModule)
        {
            base.RemoveModule(deviceModule);
            _modules.Remove(deviceModule);
        }

        protected virtual void WhenModuleCommandFails(object sender, ErrorEventArgs e)
        {
            // Failures are surfaced as errors only while cycling or while a script runs; otherwise
            // they are only logged.
            if (IsCycling || ScriptRunner.HasRunningScript)
            {
                RaiseErrorOccurred(e);
            }
            else
            {
                Logger.WarnFormatted("Command from {0} failed because '{2}': {1}", sender, e.Exception, e.Message);
            }

            // An aborting failure during cycling stops cycling, suspends scripts, stops collection
            // and clears pending commands, in that order.
            if (e.Abort && IsCycling)
            {
                IsCycling = false;
                ScriptRunner.Suspend();
                StopCollection(CollectionMode);
                Dispatcher.ResetCommands();
            }
        }

        protected virtual void WhenModuleUnexpectedlyResets(object sender, EventArgs e)
        {
            lock (_lock)
            {
                // Ignored while the device is disabled, during a firmware update, or when
                // IgnoreUnexpectedModuleReset is set.
                if (!IsEnabled || IsFirmwareUpdating || IgnoreUnexpectedModuleReset)
                    return;

                var module = sender as HM800Module;
                if (module == null)
                    return;

                var msg = string.Format(CultureInfo.CurrentCulture, CollectionEnabled
                    ? Resource.HM800_UnexpectedModuleResetDuringCollectionFormat
                    : Resource.HM800_UnexpectedModuleResetFormat, module.ModuleName);
                // An unexpected reset disables the whole device through CleanupAfterFailure, with
                // a message that says whether collection was running.
                CleanupAfterFailure(msg, new HM800Exception(msg));
            }
        }

        protected virtual void WhenLevelDetectTrips(object sender, LevelDetectEventArgs e)
        {
            // Trips only act during Level collection.
            if (!CollectionEnabled || CollectionMode != CollectionMode.Level)
                return;

            // With two observers, a trip on either side queues a cycle start for both observers,
            // without checking for scripts already queued, and the trigger is not re-enabled here.
            if (TotalObservers == 2)
            {
                if (e.LeftTriggered || e.RightTriggered)
                {
                    QueueScript(CycleScriptType.CycleStart, 1);
                    QueueScript(CycleScriptType.CycleStart, 2);
                }
            }
            else
            {
                // With one observer, a start is queued only if none is already running or queued.
                // The trigger is re-enabled after a 500 delay.
                if ((e.LeftTriggered || e.RightTriggered) && !ScriptRunner.HasRunningOrQueuedCycleScript(CycleScriptType.CycleStart, 1))
                    QueueScript(CycleScriptType.CycleStart, 1);

                e.ReenableTrigger = true;
                e.ReenableDelay = 500;
            }
        }

        protected virtual void WhenClearDelayTriggers(object sender, EventArgs e)
        {
            lock (_lock)
            {
                // Counts the observers whose cycle end script was queued. Example: two observers,
                // both queued, gives FlushesRemaining 2.
                FlushesRemaining = 0;
                for (var observer = 1; observer <= TotalObservers; observer++)
                {
                    if (QueueScript(CycleScriptType.CycleEnd, observer))
                        FlushesRemaining++;
                }
            }
        }

        protected void WhenTareWarningOccurs(object sender, TareWarningEventArgs e)
        {
            // Falls back to an empty name when the sender is not an HM800Module. The tare value is
            // formatted with up to three decimals.
            var moduleName = (sender as HM800Module)?.ModuleName ?? string.Empty;
            Logger.Info(string.Format(CultureInfo.CurrentCulture, Resource.HM800Device_WhenTareWarningOccurs__0___1__is_out_of_tare___2___,
                moduleName, e.DeviceProperty.DisplayName.ToLower(CultureInfo.CurrentCulture), e.TareValue.ToString("0.###", CultureInfo.CurrentCulture)).Trim());
            RaiseTareWarning(e);
        }

        protected virtual void WhenHaltOnTareWarningValueChanges(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            // The cast throws if the received value is not a boolean.
            AnalogModule.FailTareCommandOnWarning = (bool)e.Value;
        }

        protected virtual void WhenUnsolicitedReplyIsReceived(object sender, UnsolicitedReplyEventArgs e)
        {
            // Replies with any other id are left unhandled for other subscribers.
            if (e.CommandId == RemoteACommandId)
            {
                RaiseCycleRequested();
                RaiseRemoteEnterPressed();
                e.Handled = true;
            }
        }

        protected virtual void WhenMessageProviderDisconnects(object sender, DisabledEventArgs e)
        {
            // Expected disconnects are ignored here.
            if (!e.Unexpected)
                return;

            // Diagnostics are kept while the provider is recovering.
            if (!e.Recovering)
                DisableDiagnostics();

            // If a firmware update was in progress, the disconnect is reported as an update
            // failure and the device is shut down. Otherwise the disabled event is re-raised with
            // the same reason and recovery flags.
            if (CleanupFirmwareUpdater())
            {
                var exception = new FirmwareUpdateException(Resource.HM800Device_WhenMessageProviderDisconnects_The_device_lost_connection_during_the_update_);
                RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(exception, null));
                CleanupAfterFailure(Resource.HM800_UnableToRestoreConnection, exception);
            }
            else
            {
                RaiseDeviceDisabled(new DisabledEventArgs(this, e.Reason, e.Unexpected, e.Recoverable) { Recovering = e.Recovering });
            }
        }

        private void WhenMessageProviderConnects(object sender, EnabledEventArgs e)
        {
            if (!e.IsReconnect)
                return;

            // Only reconnects are handled. Pending commands are cleared before the enabled event
            // and before level triggers are restored.
            Dispatcher.ResetCommands();
            RaiseDeviceEnabled(new EnabledEventArgs(this, true));
            HandleSuccessfulReconnect();
        }

        private void WhenMessageProviderErrorOccurs(object sender, ExceptionEventArgs e)
        {
            Logger.Error(e.Message, e.Exception);
        }

        private void WhenDispatcherErrorOccurs(object sender, ErrorEventArgs e)
        {
            RaiseErrorOccurred(e);
        }

        private void WhenFatalModuleErrorOccurs(object sender, FatalModuleErrorEventArgs e)
        {
            var msg = string.Format(CultureInfo.CurrentCulture, CollectionEnabled
                ? Resource.HM800_UnexpectedModuleErrorDuringCollectionFormat
                : Resource.HM800_UnexpectedModuleErrorFormat, e.Module.ModuleName);
            // The module's exception is kept as the inner exception.
            CleanupAfterFailure(msg, new HM800Exception(msg, e.Exception));
        }

        private void WhenLimitSwitchTimesOut(object sender, LimitSwitchTimedOutEventArgs e)
        {
            // Interval actuations give a plain timeout message. For other types, Open reads as
            // opening and every other type as closing. Either way it is only a warning.
            var message = e.ActuationType == ActuationType.Interval
                ? string.Format(CultureInfo.InvariantCulture, Resource.HM800Device_WhenLimitSwitchTimesOut_The_limit_switch_on_actuator__0____1___timed_out_, string.Empty, e.ActuatorName)
                : string.Format(CultureInfo.InvariantCulture, Resource.HM800Device_WhenLimitSwitchTimesOut_The_limit_switch_on_actuator__0____1___timed_out_while__2__, string.Empty, e.ActuatorName, e.ActuationType == ActuationType.Open ? "opening" : "closing");
            Logger.Info(message);
            RaiseWarningOccurred(new WarningEventArgs(message));
        }

        private void WhenAutoManualModeChanges(object sender, EventArgs e)
        {
            CollectionHaltedMessage = Resource.SwitchTheConsoleBackToAutoModeToProceedWithHarvest;
            // Collection is marked halted while the console is in Manual mode. The message is set
            // before the change is raised.
            IsCollectionHalted = ConsoleModule.AutoManualMode == AutoManualMode.Manual;
            RaiseIsCollectionHaltedChanged();
        }

        protected void CleanupAfterFailure(string message, Exception exception)
        {
            // Each stage sits in its own try block, so a failure in one stage does not skip the
            // later ones.
            try
            {
                DisableDiagnostics();
                ScriptRunner.Suspend();
                Dispatcher.ResetCommands();
            }
            catch (Exception exc)
            {
                Logger.Error("An error occurred while shutting down the script engine.", exc);
            }

            if (CollectionEnabled)
            {
                try
                {
                    IsCycling = false;
                    StopCollection(CollectionMode);
                }
                catch (Exception exc)
                {
                    Logger.Error("An error occurred while stopping collection.", exc);
                }
            }

            Disconnect();
            // The device is reported disabled as unexpected and not recoverable, carrying the
            // failure's exception.
            RaiseDeviceDisabled(new DisabledEventArgs(this, message, true, false, exception));
        }

        #endregion

        #region Collection

        protected virtual IGrainMeasurementAggregator GetGrainMeasurementAggregator(DevicePropertyUnits weightUnits,
            Dictionary<string, IDeviceProperty> weightDependencyUnits, DevicePropertyUnits moistureUnits,
            Dictionary<string, IDeviceProperty> moistureDependencyUnits, DevicePropertyUnits testWeightUnits,
            Dictionary<string, IDeviceProperty> testWeightDependencyUnits)
        {
            // The aggregator gets the MinimumWeightThreshold value current at creation.
            return new GrainMeasurementAggregator(weightUnits, weightDependencyUnits, moistureUnits,
                moistureDependencyUnits, testWeightUnits, testWeightDependencyUnits, MinimumWeightThreshold);
        }

        protected override void StartCollection(CollectionMode collectionMode)
        {
            base.StartCollection(collectionMode);
            // Subscribes after the base has started collection. StopCollection unsubscribes before
            // the base stops, so the data source getters must return the same instances at both
            // times.
            if (WeightDataSource != null) WeightDataSource.ValueReceived += WhenWeightIsRetrieved;
            if (MoistureDataSource != null) MoistureDataSource.ValueReceived += WhenMoistureIsRetrieved;
            if (TestWeightDataSource != null) TestWeightDataSource.ValueReceived += WhenTestWeightIsRetrieved;
        }

        protected override void StopCollection(CollectionMode collectionMode)
        {
            if (WeightDataSource != null) WeightDataSource.ValueReceived -= WhenWeightIsRetrieved;
            if (MoistureDataSource != null) MoistureDataSource.ValueReceived -= WhenMoistureIsRetrieved;
            if (TestWeightDataSource != null) TestWeightDataSource.ValueReceived -= WhenTestWeightIsRetrieved;
            base.StopCollection(collectionMode);
        }

        protected override void OnPlotStarted(int observer, int currentCycle)
        {
            // The observer's totals are cleared before the base starts the plot.
            GrainMeasurementAggregator.Reset(observer);
            base.OnPlotStarted(observer, currentCycle);
        }

        protected virtual void WhenWeightIsRetrieved(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            // The reading is stored under CurrentObserver and CurrentCycle as they are when the
            // event arrives.
            SetWeightCycleData(e, CurrentObserver, CurrentCycle);
            MarkDataReceived(WeightDataSource);
        }

        protected virtual void WhenMoistureIsRetrieved(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            SetMoistureCycleData(e, CurrentObserver, CurrentCycle);
            MarkDataReceived(MoistureDataSource);
        }

        protected virtual void WhenTestWeightIsRetrieved(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            SetTestWeightCycleData(e, CurrentObserver, CurrentCycle);
            MarkDataReceived(TestWeightDataSource);
        }

        private void MarkDataReceived(IDataSourceProperty source)
        {
            // A set, so repeated readings of one source in one cycle count once.
            lock (_dataReceived)
                _dataReceived.Add((CurrentObserver, CurrentCycle, source));
        }

        /// <summary>Forgets the readings received for the cycle, so the next ones count afresh.</summary>
        protected void InvalidateDataReceived(int observer, int cycle)
        {
            lock (_dataReceived)
                _dataReceived.RemoveWhere(d => d.Observer == observer && d.Cycle == cycle);
        }

        /// <summary>True once every enabled data source has reported for the current cycle.</summary>
        public override bool HasRetrievedAllCycleData()
        {
            lock (_dataReceived)
            {
                // Null or disabled sources are not required. Example: with only weight enabled,
                // one weight reading for the current cycle gives true; with no source enabled, the
                // result is true at once.
                return new[] { WeightDataSource, MoistureDataSource, TestWeightDataSource }
                    .Where(s => s != null && s.IsEnabled)
                    .All(s => _dataReceived.Contains((CurrentObserver, CurrentCycle, s)));
            }
        }

        protected virtual void SetWeightCycleData(DevicePropertyValueReceivedEventArgs e, int observer, int cycleNumber) =>
            GrainMeasurementAggregator.SetWeightData(Convert.ToDouble(e.Value, CultureInfo.InvariantCulture), observer, cycleNumber, new Dictionary<string, object>());

        protected virtual void SetMoistureCycleData(DevicePropertyValueReceivedEventArgs e, int observer, int cycleNumber) =>
            GrainMeasurementAggregator.SetMoistureData(Convert.ToDouble(e.Value, CultureInfo.InvariantCulture), observer, cycleNumber, new Dictionary<string, object>());

        protected virtual void SetTestWeightCycleData(DevicePropertyValueReceivedEventArgs e, int observer, int cycleNumber) =>
            GrainMeasurementAggregator.SetTestWeightData(Convert.ToDouble(e.Value, CultureInfo.InvariantCulture), observer, cycleNumber, new Dictionary<string, object>());

        public override PlotValue GetPlotValue(IDataSourceProperty dataSource, int observer, int completedCycles, int range, int row)
        {
            // Sources are matched by reference to the current data source instances. Any other
            // source goes to the base class.
            if (dataSource == WeightDataSource)
                return GrainMeasurementAggregator.GetTotalWeight(observer);
            if (dataSource == MoistureDataSource)
                return GrainMeasurementAggregator.GetAverageMoisture(observer);
            if (dataSource == TestWeightDataSource)
                return GrainMeasurementAggregator.GetAverageTestWeight(observer);
            return base.GetPlotValue(dataSource, observer, completedCycles, range, row);
        }

        public override CycleValue GetCycleValue(IDataSourceProperty dataSource, int observer, int currentCycle, int range, int row)
        {
            if (dataSource == WeightDataSource)
                return GrainMeasurementAggregator.GetWeightData(observer, currentCycle);
            if (dataSource == MoistureDataSource)
                return GrainMeasurementAggregator.GetMoistureData(observer, currentCycle);
            if (dataSource == TestWeightDataSource)
                return GrainMeasurementAggregator.GetTestWeightData(observer, currentCycle);
            return base.GetCycleValue(dataSource, observer, currentCycle, range, row);
        }

        /// <summary>Starts streaming live weights for the real-time views.</summary>
        public void EnableRealTimeData()
        {
            // Does nothing when the analog module has no weight poller.
            AnalogModule.WeightPoller?.Enable();
        }

        public void DisableRealTimeData()
        {
            AnalogModule.WeightPoller?.Disable();
        }

        #endregion

        #region Scripts, tare and glean

        protected virtual void AddActuatorScriptVariables()
        {
            ScriptRunner.AddVariable(new ScriptVariable("actuator_module1", ActuatorModule1));
            ScriptRunner.AddVariable(new ScriptVariable("actuator_module2", ActuatorModule2));
        }

        /// <summary>Runs the Tare device script.</summary>
        public void Tare()
        {
            // Tared is raised only when the script returns no error; an error is rethrown as a
            // ScriptException.
            var error = RunDeviceScript(DeviceScriptType.Tare);
            if (error != null)
                throw new ScriptException(error.Message, error);
            Tared?.Invoke(this, EventArgs.Empty);
        }

        public void RunCalibrationCycle()
        {
            var error = RunDeviceScript(DeviceScriptType.Calibration);
            if (error != null)
                throw new ScriptException(error.Message, error);
        }

        public virtual void Print(string data)
        {
            if (PrinterEnabled)
                ConsoleModule.Print(data);
        }

        public virtual void EnterGlean()
        {
            // The GleanStart script is optional. If it fails, the exception leaves the glean flag
            // and events unchanged.
            if (ScriptRunner.HasDeviceScript(DeviceScriptType.GleanStart))
            {
                var error = RunDeviceScript(DeviceScriptType.GleanStart);
                if (error != null)
                    throw new ScriptException(error.Message, error);
            }

            IsGleanModeActive = true;
            RaiseGleanStart();
        }

        public virtual void ExitGlean()
        {
            // The GleanStop script is optional. If it fails, the exception leaves glean mode
            // marked active.
            if (ScriptRunner.HasDeviceScript(DeviceScriptType.GleanStop))
            {
                var error = RunDeviceScript(DeviceScriptType.GleanStop);
                if (error != null)
                    throw new ScriptException(error.Message, error);
            }

            IsGleanModeActive = false;
            GleanStopped?.Invoke(this, EventArgs.Empty);
        }

        protected void RaiseGleanStart() => GleanStarted?.Invoke(this, EventArgs.Empty);

        public void SimulateRemoteEnter()
        {
            // Has the same effect as receiving the remote enter reply, minus marking any reply
            // handled.
            RaiseCycleRequested();
            RaiseRemoteEnterPressed();
        }

        public IDeviceCommandResult ResetSettings(DeviceCommandCallback callback = null) =>
            AnalogModule.ResetSettings(callback);

        public override void EnableDiagnostics()
        {
            base.EnableDiagnostics();
            // Subclass hooks run after the base has changed the diagnostics state.
            OnDiagnosticsEnable();
        }

        public override void DisableDiagnostics()
        {
            base.DisableDiagnostics();
            OnDiagnosticsDisable();
        }

        protected virtual void OnDiagnosticsEnable()
        {
        }

        protected virtual void OnDiagnosticsDisable()
        {
        }

        protected virtual void HandleDiagnosticDisableTimeout()
        {
            // A diagnostics disable timeout only clears pending commands unless overridden.
            Dispatcher.ResetCommands();
        }

        protected void RaiseSettingsChangedEvent() => SettingsChanged?.Invoke(this, EventArgs.Empty);

        #endregion
    }
}
