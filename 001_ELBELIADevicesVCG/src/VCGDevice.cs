/*
 * Drives a gateway device over a serial CAN link: enabling subscribes to the gateway's plot, cycle
 * and sub-cycle events, builds a command processor on a CAN port, resets the DSP module, registers
 * communicating actuator modules, and checks firmware and heartbeat. CAN errors and USB
 * device-change events share the _awaitingReconnection flag, which turns a lost port into one
 * disable event and a later Reconnect. Settings live in an XML file, or in a shadow file while
 * disconnected, and InvalidateShadowSettings reconciles the two. Gateway errors pass through
 * HandleError, which asks the user through error events, and AwaitDataReceived blocks until
 * measurement handlers match the current counters.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Firmware;
using ELBELIA.Devices.Scripting;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Devices.VCG.DeviceProperties;
using JS.Common;

namespace ELBELIA.Devices.VCG
{
    using NodeState = VCG.NodeState;
    /// <summary>
    /// Abstract base that holds the connection, module, settings and counter state for one gateway.
    /// Derived classes supply GetFirmwareInstaller and ConfigureGrainGageType. They must also set
    /// VcgCommands before the device is enabled, because EnableDevice, DisableDevice and most
    /// properties dereference it without a null check.
    /// </summary>
    public abstract class VCGDevice : PlotCollector, IVCGDevice, IVCGModule, IVCGCommunication,
            ITarableDevice,
            IActuatorProvider, IScriptedDevice, IFirmwareInstallable, IGrainMeasurer, IHMGleanable, IHmCanModule
    {
        /// <summary>
        /// Timeout argument handed to every firmware installer's ValidateFirmwareVersionRequirement
        /// call in ValidateFirmwareVersions.
        /// </summary>
        private const int ModulePingTimeout = 2000;
        /// <summary>
        /// Actuator modules keyed by CAN address. The dictionary itself is the lock object, and it
        /// is held by AddOrCreateActuatorHardwareModule, RemoveActuatorModules and the
        /// ActuatorModules snapshot, so adds, removals and enumeration never overlap.
        /// </summary>
        private readonly Dictionary<byte, VCGHardwareModule> _actuatorModules = new Dictionary<byte, VCGHardwareModule>();
        /// <summary>
        /// Sentinel returned by HandleError and HandleInitializationErrors when an error was set
        /// aside rather than resolved. A null return means nothing is left to handle, and any other
        /// string comes from ConfigureGrainGageType.
        /// </summary>
        protected const string IgnoreErrors = "__Ignore";
        /// <summary>The name of the sub-folder containing the INI files which hold the inital settings</summary>
        public const string SettingsFolderName = "Settings";
        /// <summary>
        /// Last counter value seen per tare type in SetTareWarningFlag. A warning whose counter
        /// equals the stored value is treated as a repeat and not raised again. OnTareCheckComplete
        /// empties the dictionary.
        /// </summary>
        private readonly Dictionary<TareType, int> _tareWarningDebounce = new Dictionary<TareType, int>();
        /// <summary>
        /// True after a disconnection has been announced. While it is set, ProcessCanError drops
        /// further CAN errors and WhenDeviceChanges ignores extra removal events. A device-added
        /// event then clears the flag and calls Reconnect.
        /// </summary>
        private bool _awaitingReconnection;
        /// <summary> The current plot counter received from VCG </summary>
        
        private int _currentPlot;
        /// <summary>
        /// Created once, on the first GetCanPort call, and subscribed to WhenDeviceChanges.
        /// DisableDevice disposes it and sets it back to null.
        /// </summary>
        private ManagedDeviceChangeNotifier _deviceChangeListener;

        /// <summary>
        /// Gives the installer for a module. FirmwareInstallers, GetFirmwareVersionRequirement and
        /// the actuator firmware-update path all use it.
        /// </summary>
        protected abstract FirmwareInstaller GetFirmwareInstaller(IVCGModule module);

        /// <summary>
        /// Its return value is what HandleError returns when the user chooses retry for an
        /// unconfigured or invalid grain gage type.
        /// </summary>
        protected abstract string ConfigureGrainGageType();
        
        /// <summary>
        /// Stores the roots and the name, and creates the measurement aggregator bound to this
        /// device. It then registers four boolean settings by name so they exist in the settings
        /// store. SkipFirmwareValidation and SkipModuleValidation are read and written through
        /// GetValue and SetValue below.
        /// </summary>
        protected VCGDevice(string configRoot, string deviceRoot, IDeviceScriptRunner scriptRunner, IDeviceLoggerProvider loggerProvider, string name)
            : base(scriptRunner, loggerProvider.GetDeviceLogger(name))
        {
            LoggerProvider = loggerProvider;
            Name = name;
            ConfigurationRoot = configRoot;
            DeviceRoot = deviceRoot;
            GrainMeasurementAggregator = new H2MeasurementAggregator(this,Logger);
            RegisterSetting<bool>(nameof(SkipModuleValidation), null, null, null, null, null, false, null, null, null, false);
            RegisterSetting<bool>(nameof(SkipFirmwareValidation), null, null, null, null, null, false, null, null, null, false);
            RegisterSetting<bool>(nameof(SkipInitialization), null, null, null, null, null, false, null, null, null, false);
            RegisterSetting<bool>("SkipSettingsRefresh", null, null, null, null, null, false, null, null, null, false);
        }

        /// <summary>
        /// Latest state reported by the heartbeat command. WaitForHeartBeat polls it, and
        /// ValidateModules checks it before deciding whether a heartbeat wait is needed.
        /// </summary>
        public NodeState NodeState { get { return VcgCommands.Heartbeat.NodeState; } }

        public virtual bool SkipFirmwareValidation
        {
            // Backed by the setting registered in the constructor. When it is true,
            // ValidateModules skips ValidateFirmwareVersions after the DSP reset.
            get { return GetValue<bool>(nameof(SkipFirmwareValidation)); }
            set { SetValue<bool>(value, nameof(SkipFirmwareValidation)); }
        }

        /// <summary> Gets or sets the cycle time. </summary>
        /// <value> The cycle time . </value>
        public virtual DeviceProperty<int> CycleTime { get;protected set; }

        /// <summary>
        /// Gets the temporary settings filepath.
        /// </summary>
        /// <value>The temp settings filepath.</value>
        public virtual string TempSettingsFilepath
        {
            // Shadow file in the same folder as SettingsFilepath. PersistSettings writes it when
            // the device is neither enabled nor enabling. Its existence makes LoadSettingsFromDisk
            // read it in place of the main file, and makes InvalidateShadowSettings ask the user
            // which copy wins.
            get { return Path.Combine(SettingsRoot, "H2Settings.xml.sdw"); }
        }
        internal protected virtual VCGCommandRegistry CommandRegistry
        {
            // The as-cast gives null when VcgCommands is some other IVcgCommands implementation.
            // CreateAndEnableCommandProcessor and DisableDevice use this registry.
            get { return VcgCommands as VCGCommandRegistry; }
        }

        /// <summary>
        /// Gets or sets the command processor.
        /// </summary>
        /// <value>The command processor.</value>
        internal protected virtual IVCGCommandProcessor CommandProcessor { get; set; }

        protected internal int CurrentPlot
        {
            // CompareExchange with equal value and comparand leaves the field unchanged and
            // returns it, which gives an atomic read. It pairs with the Interlocked.Increment in
            // OnVCGPlotStart and the Exchange in the setter.
            get { return Interlocked.CompareExchange(ref _currentPlot, 0, 0); }
            protected set { Interlocked.Exchange(ref _currentPlot, value); }
        }

        /// <summary>Gets or sets the current cycle value received from VCG</summary>
        /// <value>The current VCG cylce</value>
        public int CurrentVCGCycle { get; private set; }

        /// <summary>Gets or sets the current sub cycle value received from VCG</summary>
        /// <value>The current VCG sub cylce</value>
        public int CurrentSubCycle { get; private set; }

        /// <summary>Gets or sets the calibration weight in grams.</summary>
        /// <value> The calibration weight in grams. </value>

        protected internal DeviceProperty<double> Weight { get; } = VCGProperties.Weight;

        public DspTiltSettingsModule DspTiltSettingsModule { get; protected set; }

        protected bool? LastSaveResult { get; set; }

        public H2MeasurementAggregator GrainMeasurementAggregator { get; protected set; }

        #region Extended IDevice Level Methods

        public virtual bool SkipInitialization { get; set; }

        /// <summary>
        /// Backed by the setting registered in the constructor. When it is true, EnableDevice skips
        /// ValidateModules entirely, including the DSP reset and the heartbeat check.
        /// </summary>
        public bool SkipModuleValidation
        {
            get { return GetValue<bool>(nameof(SkipModuleValidation)); }
            set { SetValue<bool>(value, nameof(SkipModuleValidation));}
        }
        #endregion
        public ICanPort CanPort
        {
            get { return CanPortImplementation; }
        }

        public IDeviceCommandResult ResetSettings(DeviceCommandCallback callback = null)
        {
            Logger.Info("Sending factory reset command");
            // Sends the factory-reset command and returns its pending result without waiting, so
            // the caller decides whether to block on it.
            return VcgCommands.FactoryReset.Send();
        }

        public string ConfigurationRoot { get; }

        public string DeviceRoot { get; }

        /// <summary>Gets the settings root.</summary>
        /// <value>The settings root.</value>
        public string SettingsRoot
        {
            // Folder for the working settings files. When the main file is missing,
            // LoadSettingsFromDisk copies a default into it from DeviceRoot plus the same folder
            // name.
            get { return Path.Combine(ConfigurationRoot, SettingsFolderName); }
        }

        /// <summary>returns the path of the persisted settings file.  Setting to switch on the VCG type is in <see cref="SettingsFilepath"/></summary>
        public virtual string SettingsFilepath
        {
            get { return Path.Combine(SettingsRoot, "H2Settings.xml"); }
        }

        public event EventHandler<TareWarningEventArgs> TareWarning;

        public bool IsFlush { get; protected set; }

        public event EventHandler Tared;
        
        public virtual bool HaltOnTareWarning { get; set; }

        /// <summary>
        /// Virtual with an empty body, so a tare at this level does nothing and derived classes
        /// provide it.
        /// </summary>
        public virtual void Tare()
        {
        }

        public IList<IFirmwareInstaller> FirmwareInstallers
        {
            // Builds a new list on each access: one installer per hardware module, with duplicates
            // removed by Distinct and nulls dropped by OfType. Modules that share an installer
            // therefore contribute it once.
            get { return GetHardwareModules().OfType<IVCGModule>().Select(GetFirmwareInstaller).Distinct().OfType<IFirmwareInstaller>().ToList(); }
        }

        /// <summary>
        /// Adds the firmware search path.
        /// </summary>
        /// <param name="path">The path.</param>
        public virtual void AddFirmwareSearchPath(string path)
        {
            // Because FirmwareInstallers is rebuilt from the current modules, the path only
            // reaches installers for modules known at the time of this call.
            foreach (var installer in FirmwareInstallers)
            {
                installer.AddSearchPath(path);
            }
        }

        public bool IsEnabling { get; protected set; }

        public IVcgCommands VcgCommands { get; protected set; }

        public GrainGageType GrainGageType
        {
            // Falls back to Classic when the commands or the system settings are not yet
            // available. MoistureRequired therefore reports Recoverable in that state.
            get { return VcgCommands?.SystemSettings?.GrainGageType.Value ?? GrainGageType.Classic; }
        }


        IList<IActuator> IActuatorProvider.Actuators
        {
            get { return VcgCommands.ActuatorCommands.Actuators; }
        }

        public void NotifySettingsChanged()
        {
            base.RaiseSettingsChanged();
        }

        #region Actuator Modules

        /// <summary>Gets the hardware modules.</summary>
        /// <returns>An array of hardware IDeviceModules.</returns>
        public virtual IList<IDeviceModule> GetHardwareModules()
        {
            // DSP module first, then the actuator snapshot. OfType drops a null DspModule, so
            // before the DSP module is set the list holds only actuator modules.
            return new[] {DspModule}.Concat(ActuatorModules).OfType<IDeviceModule>().ToList();
        }

        public IReadOnlyList<VCGHardwareModule> ActuatorModules
        {
            get
            {
                // Copies the values under the lock, so callers enumerate a snapshot and never hold
                // the lock while AddOrCreateActuatorHardwareModule changes the dictionary.
                lock (_actuatorModules)
                {
                    return _actuatorModules.Values.ToList();
                }
            }
        }
        #endregion

        public DiagnosticModule DiagnosticModule { get; protected set; }

        public VCGHardwareModule DspModule { get; protected set; }


        public CciModule CciModule { get; protected set; }

        /// <summary>An untyped detached property; its value is read back with GetValue&lt;T&gt;.</summary>
        public DeviceProperty RegisterDetachedProperty(string propertyName, DevicePropertyMetadata propertyMetadata, DevicePropertyValueMetadata propertyValueMetadata)
        {
            // Registers the property with object as its type parameter, so the value carries no
            // compile-time type.
            return base.RegisterDetachedProperty<object>(propertyName, propertyMetadata, propertyValueMetadata);
        }

        DeviceProperty IComponentContainer.RegisterDetachedProperty<T>(string propertyName,
            DevicePropertyMetadata propertyMetadata, DevicePropertyValueMetadata propertyValueMetadata)
        {
            return base.RegisterDetachedProperty<T>(propertyName, propertyMetadata, propertyValueMetadata);
        }

        /// <summary>
        /// Only the data source and the observer reach the aggregator. The completed-cycle count is
        /// not passed on, and range and row appear only in the log line.
        /// </summary>
        public override PlotValue GetPlotValue(IDataSourceProperty dataSource, int observer, int completedCycles, int range, int row)
        {
            Logger.Debug($"Retrieving plot {dataSource.Name} data for {range},{row}");
            return GrainMeasurementAggregator.GetPlotValue(dataSource, observer);
        }

        /// <summary>
        /// Same pattern as GetPlotValue, with the current cycle also passed so the aggregator can
        /// pick the cycle's value.
        /// </summary>
        public override CycleValue GetCycleValue(IDataSourceProperty dataSource, int observer, int currentCycle, int range, int row)
        {
            Logger.Debug($"Retrieving cycle {dataSource.Name} data for {range},{row}");
            return GrainMeasurementAggregator.GetCycleValue(dataSource, observer, currentCycle);
        }

        /// <summary>
        /// Explicit interface members here and below forward to the class's protected or internal
        /// members, so collaborators holding only IVCGCommunication, IVCGModule or IVCGDevice can
        /// reach them.
        /// </summary>
        void IVCGCommunication.NotifyErrorOccurred(ErrorEventArgs e)
        {
            NotifyErrorOccurred(e);
        }

        T IVCGModule.GetValue<T>(string propertyName) { return GetValue<T>(propertyName); }

        void IVCGModule.SetValue<T>(T value, string propertyName) { SetValue(value, propertyName); }

        void IVCGModule.TrySetValue<T>(T value, bool coerce, string propertyName)
        {
            TrySetValue(value, coerce, propertyName);
        }

        T IComponentContainer.RegisterProperty<T>(T property)
        {
            return base.RegisterProperty(property);
        }


        public IDeviceLoggerProvider LoggerProvider { get; }

        IVCGCommandProcessor IVCGCommunication.CommandProcessor { get { return CommandProcessor; } }


        public override string Name { get; }
        public override string Version { get; } = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false).Cast<AssemblyInformationalVersionAttribute>().First().InformationalVersion;

        public ICanPort CanPortImplementation { get; set; }

        VCGCommandRegistry IVCGCommunication.CommandRegistry { get { return CommandRegistry; } }

        void IVCGCommunication.NotifyWarningOccurred(WarningEventArgs e)
        {
            NotifyWarningOccurred(e);
        }

        ErrorEventArgs IVCGDevice.NotifyCommandFailed(VCGCommand cmd)
        {
            return NotifyCommandFailed(cmd);
        }

        /// <summary>
        /// Maps a CAN error to a resource message and then separates a lost connection from a
        /// transient fault. A lost connection disables the device once and arms
        /// _awaitingReconnection. A transient fault becomes a warning. The Reconnected case is
        /// handled inside the switch and leaves the method early.
        /// </summary>
        void IVCGDevice.ProcessCanError(CanErrorReceivedEventArgs e)
        {
            // Errors are dropped while the device is enabling and while a reconnection is already
            // pending, so one physical disconnect produces a single disable event.
            if (IsEnabling || _awaitingReconnection)
            {
                return;
            }

            string errorMessage;
            switch (e.Error)
            {
                case CanError.CanReadError:
                    errorMessage = ELBELIA.Devices.Properties.Resource.CANReadFailure;
                    break;
                case CanError.WriteFailure:
                    errorMessage = ELBELIA.Devices.Properties.Resource.MP_DeviceWriteError;
                    break;
                case CanError.InvalidFrame:
                    errorMessage = ELBELIA.Devices.Properties.Resource.InvalidCANPacket;
                    break;
                case CanError.Unknown:
                    errorMessage = ELBELIA.Devices.Properties.Resource.UknownCANError + "\n\n" + e.Exception.Message;
                    break;
                case CanError.PortError:
                    errorMessage = ELBELIA.Devices.Properties.Resource.CANPortError;
                    break;
                case CanError.DeviceUnplugged:
                    errorMessage = ELBELIA.Devices.Properties.Resource.MP_USBUnplugged;
                    break;
                // This case returns from the method, so it never reaches the error logging or the
                // disconnect handling after the switch.
                case CanError.Reconnected:
                    if (_awaitingReconnection)
                    {
                        Logger.Info("Reconnecting after receiving serial reconnect");
                        RaiseDeviceDisabled(new DisabledEventArgs(this, ELBELIA.Devices.Properties.Resource.MP_AttemptingToRestoreConnection, true, true) { Recovering = true });
                    }
                    if (_awaitingReconnection || !IsEnabled)
                    {
                        IsEnabled = true;
                        _awaitingReconnection = false;
                        RaiseDeviceEnabled(new EnabledEventArgs(this, true));
                    }
                    else
                    {
                        Logger.Warn("Device was not awaiting a reconnection when the reconnect event occurred");
                    }
                    return;
                default:
                    // Any CanError value not listed above ends here with an exception rather than
                    // a message.
                    throw new ArgumentOutOfRangeException();
            }

            Logger.Error($"Received CAN Error '{errorMessage}' {e.Frame}: {e.Error}", e.Exception);
            // The error counts as a disconnection when there is no processor, the processor
            // reports itself disabled, or the port's own connection check fails. Otherwise the
            // link is still up and the error is only reported as a warning in the else branch.
            if (CommandProcessor == null || !CommandProcessor.IsEnabled || !CommandProcessor.CanPort.CheckConnection())
            {
                Logger.Debug("Command processor disabled after CAN error received");
                try
                {
                    // The processor is disposed only when it exists and reports itself disabled.
                    // If it is still enabled but the port check failed, it is kept.
                    if (CommandProcessor != null && !CommandProcessor.IsEnabled)
                    {
                        CommandProcessor?.Dispose();
                        this.CommandProcessor = null;
                    }
                }
                catch (Exception disposeException)
                {
                    // If disposing throws, a disable event carrying both messages is raised and
                    // the method returns. This happens before IsEnabled is cleared and before
                    // _awaitingReconnection is set.
                    Logger.Error(disposeException.Message, disposeException);
                    var args = new DisabledEventArgs(this,
                        errorMessage + Environment.NewLine + disposeException.Message, true, false, e.Exception);
                    RaiseDeviceDisabled(args);
                    return;
                }

                // Cleared directly because the disable event raised next may be recoverable, and
                // RaiseDeviceDisabled only clears IsEnabled for non-recoverable events.
                IsEnabled = false;

                // Only the first disconnection raises the disable event. Setting the flag
                // afterwards makes the next device-added event in WhenDeviceChanges start
                // Reconnect.
                if (!_awaitingReconnection)
                {
                    var args = new DisabledEventArgs(this, errorMessage, true, true, e.Exception);
                    RaiseDeviceDisabled(args);

                    _awaitingReconnection = true;
                }
                else
                {
                    Logger.Warn("Disconnection event has already been raised previously: " + errorMessage);
                }
            }
            else
            {
                // The port is still connected, so the user sees only a warning and IsEnabled stays
                // as it was.
                this.RaiseWarningOccurred(new WarningEventArgs(errorMessage));
            }
        }

        public int FlushesDuringStrip { get { return 1; } }
        IGrainMeasurementAggregator IGrainMeasurer.GrainMeasurementAggregator { get { return GrainMeasurementAggregator; } }


        public virtual IDataSourceProperty MoistureDataSource { get; }

        public bool RepetitiveWeightSupported { get; protected set; }

        public virtual IDataSourceProperty TestWeightDataSource { get; }

        public virtual TestWeightType TestWeightType { get; }

        public IDataSourceProperty WeightDataSource { get { return Weight; } }

        public double MinimumWeightThreshold { get { return VcgCommands.WeightSensor.MinimumWeightThreshold.Value; } }

        /// <summary>
        /// ELWS needs no moisture, Classic has recoverable moisture, and any other type requires
        /// it. Because GrainGageType falls back to Classic, an unready device reports Recoverable.
        /// </summary>
        public MoistureRequirementType MoistureRequired
        {
            get
            {
                if (GrainGageType.Equals(GrainGageType.ELWS))
                {
                    return MoistureRequirementType.NotRequired;
                }
                else if (GrainGageType == GrainGageType.Classic)
                {
                    return MoistureRequirementType.Recoverable;
                }
                else
                {
                    return MoistureRequirementType.Required;
                }
            }
        }

        public virtual bool MoistureConnected => true;

        public event EventHandler GleanStarted;
        public event EventHandler GleanStopped;

        public bool IsGleanModeActive { get; protected set; }

        public void EnterGlean()
        {
            Logger.Info("Entering glean mode");
            // A HarvestEnter device script takes priority over the built-in command. If the script
            // reports an error, it is wrapped in a ScriptException and thrown, so
            // IsGleanModeActive stays false and GleanStarted is not raised.
            if (ScriptRunner.HasDeviceScript(DeviceScriptType.HarvestEnter))
            {
                Exception error = this.RunDeviceScript(DeviceScriptType.HarvestEnter);
                if (error != null)
                {
                    throw new ScriptException(error.Message, error);
                }
            }
            else
            {
                // With no script, the gateway is switched to glean collection and the call blocks
                // until the command completes.
                VcgCommands.H2ControlCommands.Send(GatewayCollectionMode.Glean).Wait();
            }
            IsGleanModeActive = true;
            RaiseGleanStart();
        }
        public void ExitGlean()
        {
            Logger.Info("Exiting glean mode");
            // A HarvestExit script takes priority. A script error is thrown before the glean flag
            // is cleared, so the device still reports glean mode as active.
            if (ScriptRunner.HasDeviceScript(DeviceScriptType.HarvestExit))
            {
                Exception error = this.RunDeviceScript(DeviceScriptType.HarvestExit);
                if (error != null)
                {
                    throw new ScriptException(error.Message, error);
                }
            }
            else
            {
                // Send the control command to set the gateway back to plot mode
                if (CollectionMode == CollectionMode.Strip)
                {
                    VcgCommands.H2ControlCommands.Send(GatewayCollectionMode.Plot).Wait();
                }
                else
                {
                    VcgCommands.H2ControlCommands.Send(GatewayCollectionMode.Plot).Wait();
                }
                // On the built-in path, once the plot-mode command has completed, a check-tare-all
                // command is sent and also waited on before glean mode is marked inactive.
                VcgCommands.H2ControlCommands.Send(Devices.VCG.Commands.Rpdo1Command.Commands.CheckTareAll).Wait();
            }
            IsGleanModeActive = false;
            RaiseGleanStopped();
        }

        protected internal event EventHandler CommandInitializationComplete;

        /// <summary>
        /// The event is raised with the sender the caller supplies, not always this device.
        /// </summary>
        protected void RaiseCommandInitializationComplete(object sender, EventArgs args)
        {
            CommandInitializationComplete?.Invoke(sender,args);
        }

        protected virtual void RaiseTared()
        {
            Tared?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// This function raises the TareWarning event and clears the previous tare this is used to hard set the tare for a calibration reset.
        /// </summary>
        /// <param name="e">The <see cref="TareWarningEventArgs"/> instance containing the event data.</param>
        protected internal virtual void RaiseTareWarning(TareWarningEventArgs e)
        {
            TareWarning?.Invoke(this, e);
        }

        internal void RaiseTareWarning(IDeviceProperty property, TareType type, double tareValue, bool isMaxTare)
        {
        }

        /// <summary>
        /// Only the weight tare maps to a device property at this level. Every other type returns
        /// null, and SetTareWarningFlag then logs it as not handled. Derived classes can override
        /// this to map more types.
        /// </summary>
        internal virtual IDeviceProperty GetTareDeviceProperty(TareType type)
        {
            IDeviceProperty result = null;
            if (type == TareType.Weight)
            {
                result = WeightDataSource;
            }
            return result;
        }

        /// <summary>
        /// Updates or creates the hardware modules first, so the actuator commands see the module
        /// list that matches the statuses they are about to process.
        /// </summary>
        protected internal void InvalidatedConnectedModules(IReadOnlyCollection<ActuatorModuleStatus> actuatorModules)
        {
            foreach (var module in actuatorModules)
            {
                AddOrCreateActuatorHardwareModule(module);
            }

            VcgCommands.ActuatorCommands.InvalidatedConnectedModules(actuatorModules);
        }


        /// <summary>
        /// Debounces tare warnings per type by counter. Example: a weight warning for plot 7 is
        /// raised and 7 is stored, and a second warning for plot 7 only logs a debug line. A
        /// warning with no counter stores -1, and a clear with no counter stores 0, so a
        /// counterless warning repeats only after a clear or after OnTareCheckComplete.
        /// </summary>
        internal void SetTareWarningFlag(TareType type, bool warning, double tareValue = 0, bool isMaxTare = false, int? plotCounter = null)
        {
            // A warning tagged with a plot counter other than CurrentPlot is dropped before it can
            // touch the debounce state. The == true comparison lets a missing counter through.
            if (plotCounter.Map(p => p != CurrentPlot) == true)
            {
                Logger.Warn($"Ignoring {type} tare warning for plot counter {plotCounter} because it does not match current plot {CurrentPlot}");
                return;
            }


            // Without a counter, warnings and clears get distinct sentinels, -1 and 0, so a clear
            // always changes the stored value and re-arms the next warning.
            var counterOrDefault = plotCounter ?? (warning ? -1 : 0);
            // The warning is a repeat only when this type already has an entry and that entry
            // equals the current counter or sentinel.
            var ignoreWarning = _tareWarningDebounce.ContainsKey(type) && _tareWarningDebounce[type] == counterOrDefault;
            if (warning && !ignoreWarning)
            {
                // Level-detect warnings have no device property, so they raise a generic
                // out-of-tare warning and skip the TareWarning event.
                if (type != TareType.LevelDetect)
                {
                    var property = GetTareDeviceProperty(type);
                    if (property == null)
                    {
                        Logger.WarnFormatted("Tare warning for {0} with tare value: {1} Not handled by VCGdevice.", type, tareValue);
                    }
                    else
                    {
                        Logger.WarnFormatted("Tare warning for {0} with tare value: {1}", type, tareValue);
                        TareWarningEventArgs args = new TareWarningEventArgs(tareValue, property, String.Empty) { IsMaxTare = isMaxTare };
                        // The tare value is converted to the property's display units. For a
                        // maximum tare it is then prefixed with the greater-than text, giving a
                        // message such as "greater than" followed by the value and its short unit.
                        string tareValueStr = DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(args.DeviceProperty.Formatter, args.DeviceProperty.DevicePropertyUnits, args.TareValue);
                        if(args.IsMaxTare)
                        {
                            tareValueStr = ELBELIA.Devices.Properties.Resource.GreaterThan + " " + tareValueStr;
                        }
                        string unitDisplay = DevicePropertyFormatter.ConvertToDisplayUnitsShort(args.DeviceProperty.DevicePropertyUnits);
                        string warningMessage = string.Format(CultureInfo.CurrentCulture, ELBELIA.Devices.Properties.Resource.TareWarning_OutOfTareFormatMessage, args.DeviceProperty.DisplayName, tareValueStr, unitDisplay);
                        RaiseWarningOccurred(new WarningEventArgs(warningMessage, ELBELIA.Devices.Properties.Resource.TareWarning + " ("+Name+")", WarningCodes.OutOfTare));
                        RaiseTareWarning(args);
                    }
                }
                else
                {
                    Logger.WarnFormatted("Level detects out of tare");
                    RaiseWarningOccurred(new WarningEventArgs(Properties.Resources.VCGDevice_SetTareWarningFlag_Level_detect_sensor_is_out_of_tare_, ELBELIA.Devices.Properties.Resource.TareWarning, WarningCodes.OutOfTare));
                }
            }
            else if (warning)
            {
                Logger.Debug($"{type} tare warning with value {tareValue:N2} was raised previously");
            }
            // Stored whether or not anything was raised. A clear call therefore records its
            // counter too, and the next warning for a different counter is raised again.
            _tareWarningDebounce[type] = counterOrDefault;
        }

        /// <summary>
        /// Empties the debounce state, so the next warning of any type is raised again even with
        /// the same counter.
        /// </summary>
        internal void OnTareCheckComplete()
        {
            _tareWarningDebounce.Clear();
        }

        protected virtual void RaiseGrainGageTypeChanged(DevicePropertyChangedEventArgs<GrainGageType> e)
        {
            GrainGageTypeChanged?.Invoke(this, e);
        }

        public event EventHandler<DevicePropertyChangedEventArgs<GrainGageType>> GrainGageTypeChanged;

        protected internal void NotifyWarningOccurred(WarningEventArgs warningEventArgs)
        {
            this.RaiseWarningOccurred(warningEventArgs);
        }

        /// <summary>
        /// Subscribes the gateway state handlers first, then builds a fresh command processor and
        /// validates the modules. On any failure the handlers are unsubscribed again. A
        /// DeviceEnableException is rethrown unchanged, and any other exception is wrapped with a
        /// CAN-port message, or with only its own message when the emulator is on. Success depends
        /// on the processor's IsEnabled.
        /// </summary>
        protected override bool EnableDevice()
        {
            try
            {
                VcgCommands.H2StateInfo.VCGPlotStart += OnVCGPlotStart;
                VcgCommands.H2StateInfo.VCGPlotComplete += OnVCGPlotComplete;
                VcgCommands.H2StateInfo.VCGCycleStart += OnVCGCycleStart;
                VcgCommands.H2StateInfo.VCGCycleComplete += OnVCGCycleComplete;

                VcgCommands.H2StateInfo.VCGSubCycleStart += OnVCGSubCycleStart;
                VcgCommands.H2StateInfo.VCGSubCycleComplete += OnVCGSubCycleComplete;

                // Starts the enable with no pending reconnection, so CAN errors raised during
                // validation are not swallowed as repeats once IsEnabling is false.
                _awaitingReconnection = false;

                // Just in case the server doesn't shut down cleanly.
                CreateAndEnableCommandProcessor(null);

                if (!this.SkipModuleValidation)
                {
                    ValidateModules();
                }
                else
                {
                    Logger.Warn("Skipping module validation");
                }
            }
            catch (DeviceEnableException)
            {
                // don't do any wrapping of exceptions
                VcgCommands.H2StateInfo.VCGPlotStart -= OnVCGPlotStart;
                // Same removals as the general catch below, so a failed enable leaves no handler
                // attached to the state events.
                VcgCommands.H2StateInfo.VCGPlotComplete -= OnVCGPlotComplete;
                VcgCommands.H2StateInfo.VCGCycleStart -= OnVCGCycleStart;
                VcgCommands.H2StateInfo.VCGCycleComplete -= OnVCGCycleComplete;
                VcgCommands.H2StateInfo.VCGSubCycleStart -= OnVCGSubCycleStart;
                VcgCommands.H2StateInfo.VCGSubCycleComplete -= OnVCGSubCycleComplete;
                throw;
            }
            catch (Exception e)
            {
                VcgCommands.H2StateInfo.VCGPlotStart -= OnVCGPlotStart;
                VcgCommands.H2StateInfo.VCGPlotComplete -= OnVCGPlotComplete;
                VcgCommands.H2StateInfo.VCGCycleStart -= OnVCGCycleStart;
                VcgCommands.H2StateInfo.VCGCycleComplete -= OnVCGCycleComplete;
                VcgCommands.H2StateInfo.VCGSubCycleStart -= OnVCGSubCycleStart;
                VcgCommands.H2StateInfo.VCGSubCycleComplete -= OnVCGSubCycleComplete;

                Logger.Warn(e.Message, e);

                // Outside the emulator the user sees the cable and port hint followed by the
                // underlying message.
                string errorMessage = ELBELIA.Devices.Properties.Resource.FailedToOpenCanPortMakeSureTheUsbCableIsPluggedInNotUsingThePort_ + "\n\n" + e.Message;
                if (EnableEmulator)
                {
                    errorMessage = e.Message;
                }

                throw new DeviceEnableException(errorMessage, e);
            }

            // A processor that was created but did not enable makes the enable fail without
            // throwing.
            return CommandProcessor.IsEnabled;
        }

        /// <summary>
        /// Replaces any processor that is left over. Disposing and clearing the old one first
        /// matters because GetVCGCommandProcessor returns the existing processor when one is set.
        /// The commands are activated on the registry before Enable, so they are in place when
        /// traffic starts.
        /// </summary>
        protected void CreateAndEnableCommandProcessor(string portName = null)
        {
            if (CommandProcessor != null)
            {
                Logger.Warn("Command processor existed previously when device was enabled");

                CommandProcessor.Dispose();
                CommandProcessor = null;
            }
            CommandProcessor = GetVCGCommandProcessor(portName);

            CommandProcessor.ActivateCommands(this.CommandRegistry);

            CommandProcessor.Enable();
        }

        /// <summary>
        /// Returns the current processor if there is one. Otherwise it creates a new one on the
        /// port from GetCanPort, logging under the CAN logger.
        /// </summary>
        public virtual IVCGCommandProcessor GetVCGCommandProcessor(string portName = null)
        {
            if (CommandProcessor != null)
            {
                return CommandProcessor;
            }
            return new VCGCommandProcessor(this, LoggerProvider.GetDeviceLogger("CAN"), GetCanPort(portName));
        }

        /// <summary>
        /// Creates the USB change listener only once. After that it reuses CanPortImplementation
        /// when set, which is why Reconnect disposes the port and sets it to null first to force a
        /// new serial port. The port name, which may be null, is passed through unchanged together
        /// with a default port detector.
        /// </summary>
        protected virtual ICanPort GetCanPort(string portName = null)
        {
            if (_deviceChangeListener == null)
            {
                _deviceChangeListener = new ManagedDeviceChangeNotifier(
                    LoggerProvider.GetDeviceLogger("USB"));
                _deviceChangeListener.DeviceChanged += WhenDeviceChanges;
            }
            if (CanPortImplementation != null)
            {
                return CanPortImplementation;
            }
            this.CanPortImplementation = new SerialCanPort(portName, null, new DefaultCanPortDetector(), LoggerProvider.GetDeviceLogger("CAN"));
            return CanPortImplementation;
        }

        /// <summary>
        /// Async void event handler. Failures from Reconnect are caught and logged here, and a
        /// device that is still disabled afterwards gets a final non-recoverable disable event.
        /// </summary>
        private async void WhenDeviceChanges(object sender, DeviceChangedEventArgs e)
        {
            Logger.Info($"Received a device change (removed: {e.DeviceRemoved} added: {e.DeviceAdded}) event from {sender?.GetType().Name} via {e.Sender}");
            if (e.DeviceRemoved)
            {
                if (_awaitingReconnection)
                {
                    Logger.Debug("Already attempting reconnect, but received another device removal event.");
                    return;
                }

                // A missing processor counts as disconnected. A removal that leaves the CAN port
                // connected, for example another USB device, raises nothing.
                if (!(CommandProcessor?.CanPort.CheckConnection() ?? false))
                {
                    _awaitingReconnection = true;

                    Logger.ErrorFormatted("The CAN port is no longer connected after a USB device was unplugged.");
                    RaiseDeviceDisabled(new DisabledEventArgs(
                        this, ELBELIA.Devices.Properties.Resource.MP_USBUnplugged, true, true));
                }

            }
            else if (e.DeviceAdded)
            {
                // Added devices matter only while a disconnect is pending. Otherwise the event is
                // ignored.
                if (!_awaitingReconnection)
                {
                    Logger.Debug("Ignoring device added event because we are not currently awaiting reconnection");
                    return;
                }

                Logger.Info("Attempting reconnection");
                RaiseDeviceDisabled(new DisabledEventArgs(
                    this, ELBELIA.Devices.Properties.Resource.MP_AttemptingToRestoreConnection, true, true) { Recovering = true });
                // The flag is cleared before the delay and the reconnect, so further added events
                // during the attempt are ignored while removal events are still handled.
                _awaitingReconnection = false;
                // Waits 500 ms, without blocking a thread, before the reconnect starts.
                await Task.Delay(500).ConfigureAwait(false);
                try
                {
                    await Reconnect().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Logger.ErrorFormatted("Failed to reconnect. {0} {1}", ex.Message, ex);
                }
                // Reconnect reports its own failures, but this extra event covers any attempt that
                // ends with the device still disabled, including a failure in the first
                // WaitForCOMPort call.
                if (!IsEnabled)
                {
                    Logger.Error(Name + " was not enabled after reconnect attempt. Forcing disconnection");
                    RaiseDeviceDisabled(new DisabledEventArgs(this, ELBELIA.Devices.Properties.Resource.MP_ConnectionRetryFailed, true, false));
                }
                _awaitingReconnection = false;
            }
        }

        /// <summary>
        /// Reconciles one reported module status with the dictionary under its lock. Known
        /// addresses are updated in place. Unknown ones are created, disabled unless Connected, and
        /// added to both the dictionary and the base module list. A repeated address never reaches
        /// Add because the ContainsKey branch handles it.
        /// </summary>
        protected void AddOrCreateActuatorHardwareModule(ActuatorModuleStatus module)
        {
            lock (_actuatorModules)
            {
                if (_actuatorModules.ContainsKey(module.Address))
                {
                    var existing = _actuatorModules[module.Address];
                    // Present counts as acceptable along with Connected, so only other statuses
                    // disable a module that is currently enabled and raise a warning.
                    if (module.Status != ModuleStatus.Connected && existing.IsEnabled && module.Status != ModuleStatus.Present)
                    {
                        Logger.Warn($"{existing.DisplayName} module status is: {module.Status}");
                        existing.Disabled = true;
                        RaiseWarningOccurred(
                            new WarningEventArgs(
                                string.Format(
                                    Properties.Resources
                                        .VCGDevice_AddOrCreateActuatorHardwareModule__0__module_status_is___1_,
                                    existing.DisplayName, module.Status),
                                Properties.Resources.VCGDevice_AddOrCreateActuatorHardwareModule_Actuator_Module_Status_Changed));
                    }
                    else if (module.Status == ModuleStatus.Connected && existing.Disabled)
                    {
                        Logger.Info($"Module '{existing.ModuleName}' has connected");
                        // An informational notice is raised only when the module is coming back
                        // from Communicating or Timedout. Other earlier statuses re-enable it
                        // silently.
                        if (module.PreviousStatus == ModuleStatus.Communicating || module.PreviousStatus == ModuleStatus.Timedout)
                        {
                            RaiseWarningOccurred(
                                new WarningEventArgs(
                                    string.Format(
                                        Properties.Resources
                                            .VCGDevice_AddOrCreateActuatorHardwareModule__0__module_status_is___1_,
                                        existing.DisplayName, module.Status),
                                    Properties.Resources.VCGDevice_AddOrCreateActuatorHardwareModule_Actuator_Module_Status_Changed)
                                { Severity = Severity.Info });
                        }
                        existing.Disabled = false;
                    }
                }
                else
                {
                    // The display name comes from the module number, while the dictionary key is
                    // the CAN address.
                    var newModule = new VCGHardwareModule(
                        this,
                        string.Format(ELBELIA.Devices.Properties.Resource.ActuatorModuleNameFormat, module.ModuleNumber),
                        module.Address);
                    // Modules created from InvalidateCommunicatingModules have status Present, so
                    // they start disabled until a Connected status re-enables them.
                    if (module.Status != ModuleStatus.Connected)
                    {
                        newModule.Disabled = true;
                    }
                    Logger.Info($"Detected {newModule.DisplayName} with status {module.Status}");
                    _actuatorModules.Add(newModule.Address, newModule);
                    base.AddModule(newModule);
                    // A module that appears after the device is enabled is always logged. The user
                    // is warned only if the new module is enabled.
                    if (this.IsEnabled)
                    {
                        Logger.Warn($"Detected actuator module " + newModule.DisplayName + " after the GrainGage was enabled");
                        if (newModule.IsEnabled)
                        {
                            RaiseWarningOccurred(new WarningEventArgs(string.Format(ELBELIA.Devices.Properties.Resource.DetectedActuatorModuleAfterConnection, newModule.DisplayName)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the old serial port once its name reappears, recreates the processor, retrying
        /// once after waiting for the port again, then validates firmware and waits for a fresh
        /// operational heartbeat. Every failure lands in the outer catch, which raises a
        /// non-recoverable disable event.
        /// </summary>
        protected virtual async Task Reconnect()
        {
            Logger.Info("Attempting reconnection to CAN port");

            string originalPortName = null;
            // Only a serial port with a known connected name is waited on and disposed here.
            // Otherwise originalPortName stays null and GetCanPort receives null.
            var p = CanPortImplementation as SerialCanPort;
            if (p != null && p.ConnectedPortName != null)
            {
                originalPortName = p.ConnectedPortName;
                await WaitForCOMPort(p.ConnectedPortName).ConfigureAwait(false);

                Logger.Info($"Reconnecting to {p.ConnectedPortName}");
                CanPortImplementation?.Dispose();
                CanPortImplementation = null;
            }

            try
            {

                // The heartbeat timestamp from before the reconnect lets
                // WaitForOperationalHeartbeat tell whether a new heartbeat has arrived since.
                DateTime lastHeartbeatBeforeReconnect = this.VcgCommands.Heartbeat.LastHeartBeat;
                try
                {
                    Logger.Debug("Recreating command processor and serial CAN port");
                    CreateAndEnableCommandProcessor(originalPortName);
                }
                catch (Exception e)
                {
                    Logger.Warn("First attempt at re-enabling CAN port failed", e);
                    CanPortImplementation?.Dispose();
                    CanPortImplementation = null;
                    // On the retry, a null port name accepts any FTDI port. If none appears, an
                    // extra 600 ms pause precedes the second attempt, and an exception from that
                    // attempt goes to the outer catch.
                    if (!await WaitForCOMPort(originalPortName).ConfigureAwait(false))
                    {
                        Logger.Warn("FTDI port not available, falling back to scan all ports");
                        await Task.Delay(600).ConfigureAwait(false);
                    }
                    Logger.Debug("Re-attempting CAN port reconnection");
                    CreateAndEnableCommandProcessor(originalPortName);
                }
                Logger.Info("Re-created command processor. Validating firmware");
                // A firmware mismatch disables the processor and throws a DeviceEnableException,
                // which ends in the outer catch.
                ValidateFirmwareVersions();

                // This await has no ConfigureAwait(false), so its continuation resumes on the
                // captured context if there is one.
                await WaitForOperationalHeartbeat(lastHeartbeatBeforeReconnect);
                // The device counts as enabled only if the new processor exists and reports itself
                // enabled.
                IsEnabled = CommandProcessor?.IsEnabled ?? false;
                if (IsEnabled)
                {
                    Logger.Info("Successfully reconnected to CAN");
                    RaiseDeviceEnabled(new EnabledEventArgs(this, true));
                }
                else
                {
                    Logger.Warn("Reconnection attempt failed");
                }
            }
            catch (Exception e)
            {
                // Reached by any failure above, including a second failed processor creation, a
                // firmware mismatch or a missing operational heartbeat.
                Logger.Error("Failed to automatically reconnect", e);
                RaiseDeviceDisabled(new DisabledEventArgs(this, ELBELIA.Devices.Properties.Resource.HM800_UnableToRestoreConnection, true, false, e));
            }
        }

        /// <summary>
        /// Polls the FTDI port list every 100 ms for up to two seconds. A null name accepts any
        /// FTDI port and a named port must appear in the list. After the timeout the name is
        /// checked once more against all serial port names, not only FTDI ones.
        /// </summary>
        private async Task<bool> WaitForCOMPort(string portName)
        {
            Stopwatch timer = Stopwatch.StartNew();
            while (timer.Elapsed.TotalSeconds < 2)
            {
                var names = SerialPortWrapper.GetFTDIPorts(Logger);
                if (portName == null)
                {
                    if (names.Count > 0)
                    {
                        Logger.Debug("FTDI port is present");
                        return true;
                    }
                }
                else if (names.Contains(portName))
                {
                    Logger.Debug("Detected FTDI port " + portName);
                    return true;
                }
                Logger.Debug("Waiting for '" + portName + "' to re-appear to reconnect");
                await Task.Delay(100).ConfigureAwait(false);
            }
            var portNames = SerialPort.GetPortNames();
            if (!portNames.Contains(portName))
            {
                Logger.Warn($"Failed to detect {portNames}");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Skips the wait when the node is operational and a heartbeat has arrived since
        /// reconnecting. Otherwise it polls every 50 ms, for at most three seconds, until a
        /// heartbeat is both new and younger than two seconds. It then throws if the node is still
        /// not operational, whether or not the loop timed out.
        /// </summary>
        private async Task WaitForOperationalHeartbeat(DateTime lastHeartbeatBeforeReconnect)
        {
            // if we are still not enabled, wait until we detect a single complete heartbeat cycle
            if ((VcgCommands.Heartbeat.NodeState != NodeState.Operational) || (lastHeartbeatBeforeReconnect == VcgCommands.Heartbeat.LastHeartBeat))
            {
                Logger.Warn($"VCG is not in the operational state ({VcgCommands.Heartbeat.NodeState} {lastHeartbeatBeforeReconnect})");
                var timeSpan = (DateTime.Now - VcgCommands.Heartbeat.LastHeartBeat);
                Stopwatch timer = Stopwatch.StartNew();
                // Example: if the last heartbeat is 5 s old, the loop keeps going; once a new
                // heartbeat arrives, the age drops under 2 s and the timestamp differs, so the
                // loop ends.
                while ((timeSpan.TotalSeconds > 2 || (lastHeartbeatBeforeReconnect == VcgCommands.Heartbeat.LastHeartBeat))
                    && timer.Elapsed.TotalSeconds < 3)
                {
                    await Task.Delay(50).ConfigureAwait(false);
                    timeSpan = (DateTime.Now - VcgCommands.Heartbeat.LastHeartBeat);
                }

                if (VcgCommands.Heartbeat.NodeState != NodeState.Operational)
                {
                    throw new DeviceEnableException(
                        "Cannot automatically reconnect. The DSP module requires re-initialization.");
                }
            }
        }

        protected override void DisableDevice()
        {
            // The base runs first, then the local resources are released: processor, port
            // reference, USB listener, command state, actuator modules and error lists. The
            // state-event handlers are removed last.
            base.DisableDevice();

            Logger.Debug("Disabling " + this.GetType().Name + " " + DisplayName);

            if (CommandProcessor != null)
            {
                CommandProcessor.Dispose();
                CommandProcessor = null;
            }
            // Only the reference is cleared here, so the next GetCanPort call creates a new serial
            // port.
            if (CanPortImplementation != null)
            {
                CanPortImplementation = null;
            }
            if (this._deviceChangeListener != null)
            {
                this._deviceChangeListener.Dispose();
                this._deviceChangeListener = null;
            }

            // Each registered command is reset, so stale results from this connection do not carry
            // into the next enable.
            foreach (var cmd in CommandRegistry)
            {
                cmd.Reset();
            }

            _awaitingReconnection = false;

            // Removes every actuator module through RemoveModule, which also unregisters its
            // commands, so they are rediscovered on the next enable.
            this.RemoveActuatorModules();

            this.PendingVcgErrors.Clear();
            this.PendingUserErrors.Clear();
            this.IgnoredVcgErrors.Clear();

            VcgCommands.H2StateInfo.VCGPlotStart -= OnVCGPlotStart;
            VcgCommands.H2StateInfo.VCGPlotComplete -= OnVCGPlotComplete;
            VcgCommands.H2StateInfo.VCGCycleStart -= OnVCGCycleStart;
            VcgCommands.H2StateInfo.VCGCycleComplete -= OnVCGCycleComplete;
            VcgCommands.H2StateInfo.VCGSubCycleStart -= OnVCGSubCycleStart;
            VcgCommands.H2StateInfo.VCGSubCycleComplete -= OnVCGSubCycleComplete;
        }

        /// <summary>
        /// Removal happens under the dictionary lock, and the dictionary is cleared only after each
        /// module has been removed from the base list.
        /// </summary>
        protected void RemoveActuatorModules()
        {
            lock (_actuatorModules)
            {
                foreach (var module in _actuatorModules.Values)
                {
                    RemoveModule(module);
                }
                _actuatorModules.Clear();
            }

        }

        internal virtual ErrorEventArgs NotifyCommandFailed(VCGCommand cmd)
        {
            var errorMessage = string.Format(ELBELIA.Devices.Properties.Resource.VCGDevice_NotifyCommandFailed_Format, cmd.Name, cmd.Exception?.Message);
            // CanRetry takes the command's one-shot override when set. Otherwise retry is offered
            // only while the processor is enabled. The override is cleared right after, so it
            // applies to this failure only.
            var args = new ErrorEventArgs(errorMessage, new DeviceCommandException(errorMessage, cmd.Exception))
            { CanRetry = cmd.OverrideCanRetry ?? (CommandProcessor != null && CommandProcessor.IsEnabled) };
            cmd.OverrideCanRetry = null;
            // Silent commands set Ignore without raising anything. Otherwise the error event is
            // raised only while the device is enabled, and its handlers choose between Ignore,
            // Retry and Abort on the returned args.
            if (cmd.FailSilently)
            {
                Logger.Warn("Silently failing command " + cmd.PendingCommandName);
                args.Ignore = true; // If fail silently is set we should never notify of a failure
            }
            else if (this.IsEnabled)
            {
                RaiseErrorOccurred(args);
            }
            else
            {
                Logger.Error("Device is not enabled so error event will not be triggered for failed command " + cmd.PendingCommandName);
            }

            // With no choice made while enabled, the failure is only logged. The args are still
            // returned, so the caller sees that no decision was taken.
            if (!args.Ignore && !args.Retry && !args.Abort && IsEnabled)
            {
                Logger.Error("Decision was not made on command failure.  Error occurred event may not be being handled");
            }

            // A retry resends the same command and blocks until it completes. The retry result is
            // only logged, and the original args are returned.
            if (args.Retry)
            {
                Logger.Warn("Retrying command " + cmd.Name);
                IDeviceCommandResult result = cmd.Send(true).Wait();
                Logger.Info($"Retry '{cmd.Name}' complete {result.Exception}");
            }

            return args;

        }

        internal void NotifyErrorOccurred(ErrorEventArgs args)
        {
            RaiseErrorOccurred(args);
        }

        /// <summary>
        /// Loads the shadow file while recording which settings it changes. If none change, the
        /// shadow file is deleted. Otherwise the user chooses to overwrite the device with the
        /// local values (Retry), discard them (Ignore), or see the details (Abort), which opens a
        /// second dialog where Abort cancels the connection.
        /// </summary>
        protected virtual void InvalidateShadowSettings()
        {
            if (!File.Exists(TempSettingsFilepath))
            {
                return;
            }
            List<DevicePropertyChangedEventArgs> changes = new List<DevicePropertyChangedEventArgs>();
            // Only registered settings or IDevicePropertySetting properties count as conflicts.
            // Other properties that change during the load are just logged.
            EventHandler<DevicePropertyChangedEventArgs> h = (sender, args) =>
            {
                if (this.HasSetting(args.Property) || args.Property is IDevicePropertySetting)
                {
                    changes.Add(args);
                    return;
                }
                Logger.Info(
                   $"{args.Property.Name} changed from {args.OldValue} to {args.NewValue} while "+
                   $"loading temporary settings, but is not a registered setting");
            };
            // The handler is attached only for the length of this load, so later property changes
            // are not collected.
            DevicePropertyChanged += h;
            LoadSettingsFromDisk();
            DevicePropertyChanged -= h;
            // No conflicting changes means the shadow file matches the device, so it is deleted
            // with no question asked.
            if (changes.Count <= 0)
            {
                File.Delete(TempSettingsFilepath);
                return;
            }
            Logger.Info($"Found {changes.Count} shadow settings that conflict"+ 
                         " with current GrainGage settings");
            
            ErrorEventArgs args1 =  new ErrorEventArgs(string.Format(ELBELIA.Devices.Properties.Resource.ModifiedDisconnectedSettingsWarning, changes.Count))
            {
                IsWarning = true,
                CanAbort = true,
                CanRetry = true,
                AbortText = ELBELIA.Devices.Properties.Resource.WhatChangedQuestion,
                IgnoreText = ELBELIA.Devices.Properties.Resource.NoDiscard,
                RetryText = ELBELIA.Devices.Properties.Resource.YesOverwrite,
                Caption = ELBELIA.Devices.Properties.Resource.DetectedUnsavedLocalSettings
            };
            RaiseErrorOccurred(args1);
            // Taken from the first dialog's answer and kept unless the details dialog replaces it.
            var retry = args1.Retry;
            if (args1.Abort)
            {
                StringBuilder errorMessage = new StringBuilder();
                errorMessage.AppendLine(ELBELIA.Devices.Properties.Resource.SettingsChangedWarning + Environment.NewLine);
                foreach (DevicePropertyChangedEventArgs args2 in changes)
                {
                    errorMessage.AppendLine(
                        String.Format(
                            ELBELIA.Devices.Properties.Resource.SettingChangeFromFormat,
                            args2.Property.DisplayName, 
                            DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(args2.Property, args2.OldValue),
                            DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(args2.Property, args2.NewValue)
                            )
                            );
                }
                // In the details dialog Retry keeps the local values, Ignore keeps the gateway's
                // values, and Abort throws and stops the connection.
                args1 = new ErrorEventArgs(errorMessage.ToString())
                {
                    Caption = ELBELIA.Devices.Properties.Resource.ChangeSettingsSummary,
                    CanAbort = true,
                    CanRetry = true,
                    AbortText = ELBELIA.Devices.Properties.Resource.Cancel,
                    IgnoreText = Properties.Resources.VCGDevice_InvalidateShadowSettings_Use_GrainGage_Settings,
                    RetryText = Properties.Resources.VCGDevice_InvalidateShadowSettings_Use_Local_Settings,
                    IsWarning = true
                };
                Logger.Info(args1.Message);
                RaiseErrorOccurred(args1);
                if (args1.Abort)
                {
                    throw new DeviceEnableException(ELBELIA.Devices.Properties.Resource.UserAbortedConnection);
                }
                else
                {
                    retry = args1.Retry;
                }
            }
            // The shadow file is deleted before the final step, so the LoadSettingsFromDisk call
            // below reads the main settings file and not the shadow file.
            File.Delete(TempSettingsFilepath);
            // Keeping local values saves the freshly loaded shadow values and skips the reload.
            // Any other answer reloads from the main file, replacing the loaded shadow values.
            if (retry)
            {
                this.SaveSettings();
                return;
            }
            LoadSettingsFromDisk();
        }

        /// <summary>
        /// Chooses the file to read in this order: the shadow file if present, then the main file,
        /// with a default copied into place when the main file is missing. If no file exists even
        /// after that, an error is logged and nothing is loaded.
        /// </summary>
        public void LoadSettingsFromDisk()
        {
            ScriptHelper scriptHelper = new ScriptHelper(new ScriptFilesValidator(null), Logger);
            string path = SettingsFilepath;
            var settingsFileInfo = new FileInfo(path);
            if (File.Exists(TempSettingsFilepath))
            {
                Logger.Info("Loading settings from temporary shadow settings file");
                path = TempSettingsFilepath;
            }
            else if (!File.Exists(path))
            {
                // The default keeps the main file's name and comes from DeviceRoot's settings
                // folder, copied into SettingsRoot.
                scriptHelper.CopyDefaultFileToCurrent(settingsFileInfo.Name, Path.Combine(DeviceRoot, SettingsFolderName), SettingsRoot);
            }
            if (!File.Exists(path))
            {
                Logger.ErrorFormatted(CultureInfo.InvariantCulture, ELBELIA.Devices.Properties.Resource.HM800SetupHelper_LoadHM800Settings_The_settings_file__0__was_not_found_, path);
                return;
            }

            Logger.Debug("Loading settings from file " + path);
            H2Settings settings = H2Settings.FromFile(path);
            settings.LoadSettings(this);

            // After loading a shadow file while disabled, the settings are rebuilt from the
            // device's current values. If the serialized forms differ, some loaded values did not
            // survive unchanged, and the rebuilt settings are written to the main file rather than
            // back to the shadow.
            if (path == TempSettingsFilepath)
            {
                if (!IsEnabled)
                {
                    string oldJson = settings.Serialize();
                    settings = H2Settings.CreateSettings(this);
                    if (oldJson != settings.Serialize())
                    {
                        Logger.Warn("Previous shadow file may have had some invalid settings:\n" + oldJson);
                        H2Settings.Serialize(SettingsFilepath, settings);
                    }
                }
            }
        }

        /// <summary>
        /// Queries each registered property of an enabled module through an enabled processor.
        /// Plain properties are timed: from the fourth query slower than 300 ms, a reset action if
        /// given resets the module and restarts once with isRetry true, which turns the timing off.
        /// Settings that come back coerced are stored back after the loop.
        /// </summary>
        public static void RefreshSettings(DeviceModule module, IVCGCommandProcessor commandProcessor,
            IDeviceLogger logger, Action<WarningEventArgs> warningAction,
            Action<DeviceModule> resetAction = null, bool isRetry = false)
        {
            if (commandProcessor == null || !commandProcessor.IsEnabled)
            {
                logger.Warn("Command processor is not enabled to refresh settings");
                return;
            }

            if (!module.IsEnabled)
            {
                logger.Warn(module.ModuleName + " is not enabled so settings will not be refreshed");
                return;
            }

            logger.Debug("Refreshing " + module.ModuleName + " settings");

            Stopwatch timer = Stopwatch.StartNew();
            var coerced = new List<IDevicePropertySetting>();
            int count = 0;
            int failures = 0;
            int slowResponses = 0;
            // failures counts consecutive failed queries across both kinds of property and is
            // reset by any success. Example: fail, fail, success, fail leaves 1, while a fourth
            // failure in a row throws.
            foreach (var setting in module.RegisteredProperties)
            {
                var devicePropertySetting = setting as IDevicePropertySetting;
                if (devicePropertySetting == null)
                {
                    var time = timer.Elapsed;
                    if (!RefreshProperty(setting, warningAction))
                    {
                        failures++;
                        if (failures > 3)
                        {
                            throw new DeviceEnableException(Devices.VCG.Properties.Resources.VCGDevice_RefreshSettings_Too_many_command_failures_to_maintain_connection);
                        }
                    }
                    else
                    {
                        failures = 0;
                    }
                    TimeSpan diff = timer.Elapsed - time;
                    // slowResponses is never reset, so four slow queries anywhere in the module
                    // trigger the reset even when fast ones come between them.
                    if (!isRetry &&  diff.TotalMilliseconds > 300)
                    {
                        slowResponses++;
                        if (slowResponses >= 4 && resetAction != null)
                        {
                            logger.Info($"Resetting module {module.ModuleName} because SDOs are taking too long to complete.");
                            resetAction(module);
                            // The recursive call passes isRetry true, so slow responses are not
                            // counted again and this branch cannot repeat.
                            RefreshSettings(module, commandProcessor, logger, warningAction, resetAction,true);
                            return;
                        }
                    }
                    count++;

                    // if after refreshing the property, it has become invalid, log it.
                    // The firmware should be handling this behaviour by making sure the
                    // default value is valid and falls within the constraints of the
                    // property.
                    var dp = setting as DeviceProperty;
                    // A coerced plain property is logged and reported through the warning action
                    // but not stored, since only settings are written back.
                    if (dp != null && dp.Coerced)
                    {
                        var message =
                            $"{dp.Name} has a coerced value ({(dp.Value)} from {dp.RawValue}), but it is not a setting. Does the firmware have a bad default?";
                        logger.Error(message);
                        warningAction?.Invoke(new WarningEventArgs(message, "Invalid Property Value Retrieved"));
                    }

                }
                else
                {
                    count++;

                    // Settings are counted before the query, so a failed setting still adds to the
                    // count logged at the end.
                    if (!RefreshProperty(devicePropertySetting, warningAction))
                    {
                        failures++;
                        if (failures > 3)
                        {
                            throw new DeviceEnableException(Devices.VCG.Properties.Resources.VCGDevice_RefreshSettings_Too_many_command_failures_to_maintain_connection);
                        }
                    }
                    else
                    {
                        failures = 0;
                    }


                    if (devicePropertySetting.Coerced)
                    {
                        coerced.Add(devicePropertySetting);
                        logger.Info($"{devicePropertySetting.Name} was coerced to {devicePropertySetting.DisplayValue} {devicePropertySetting.DisplayUnits} (raw value: {devicePropertySetting.RawValue})");
                    }

                    // Only the settings branch checks for a disconnect mid-loop. Returning here
                    // skips storing the coerced settings collected so far.
                    if (!commandProcessor.IsEnabled || !module.IsEnabled)
                    {
                        logger.Error("Aborting setting refresh because device is not enabled");
                        return;
                    }
                }
            }

            logger.InfoFormatted("Refreshed {0} properties in {1:N0} ms. {2} coerced settings", count, timer.ElapsedMilliseconds, coerced.Count);

            // Each coerced setting is written back so the stored value matches the value the
            // property was coerced to. A failed store only raises a warning.
            foreach (var value in coerced)
            {
                SaveProperty(value, warningAction);
            }
        }

        /// <summary>
        /// Writes the current settings to the main file, or to the shadow file when the device is
        /// neither enabled nor enabling. With logChanges set, the file at that path is read first
        /// and a diff is logged. On a write failure the user may retry, which calls this again
        /// without change logging for as long as they keep retrying.
        /// </summary>
        protected internal virtual void PersistSettings(bool logChanges = false)
        {
            var path = SettingsFilepath;
            FileInfo info = new FileInfo(path);

            // The directory is created from the main file's path. The shadow file lives in the
            // same folder, so this covers both targets.
            if (!info.Exists && info.Directory != null)
            {
                Directory.CreateDirectory(info.Directory.FullName);
            }

            if (!IsEnabled && !IsEnabling)
            {
                Logger.Info("Settings are being saved in a disconnected state to a shadow file");
                path = TempSettingsFilepath;
            }

            Logger.Debug("Persisting settings to disk at " + path);

            try
            {
                var newSettings = H2Settings.CreateSettings(this);

                // H2Settings.FromFile may give null for a missing or unreadable file, and the
                // null-conditional then skips the diff.
                if (logChanges)
                {
                    var oldSettings = H2Settings.FromFile(path);
                    var diff = oldSettings?.Diff(newSettings);

                    if (!string.IsNullOrEmpty(diff))
                    {
                        Logger.Info("Settings DIFF: " + Environment.NewLine + diff);
                    }
                }

                H2Settings.Serialize(path, newSettings);
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                var args = new ErrorEventArgs(e.Message, e) { Caption = Properties.Resources.VCGDevice_PersistSettings_Failed_to_Save_Settings_File, CanRetry = true };
                RaiseErrorOccurred(args);
                if (args.Retry)
                {
                    PersistSettings();
                }
            }
        }

        /// <summary>
        /// Returns null when there is no enabled processor, false when the processor or module
        /// becomes disabled partway through, and true once every candidate setting was handled.
        /// Failures of individual stores only reach the warning action and do not change the
        /// result.
        /// </summary>
        public static bool? SaveSettings(DeviceModule module, IVCGCommandProcessor commandProcessor, IDeviceLogger logger, Action<WarningEventArgs> warningAction)
        {
            Stopwatch timer = Stopwatch.StartNew();

            if (commandProcessor == null || !commandProcessor.IsEnabled)
            {
                logger.Warn("Save settings was called but the device was not enabled");
                return null;
            }

            logger.Info("Saving settings");

            foreach (var setting in module.RegisteredProperties.OfType<IDevicePropertySetting>())
            {
                if (!commandProcessor.IsEnabled || !module.IsEnabled)
                {
                    logger.Warn($"Aborting setting save after {timer.ElapsedMilliseconds} ms because device is not enabled");
                    return false;
                }
                // A setting is written only when it is not marked stored or its value was coerced.
                // A DeviceProperty that is itself disabled is skipped, with a log line.
                if (!setting.IsStored || setting.Coerced)
                {
                    if (setting is DeviceProperty && !((DeviceProperty) setting).IsEnabled)
                    {
                        logger.InfoFormatted("Setting '{0}' was disabled so it will not be saved", setting.Name);
                    }
                    else
                    {
                        logger.Info($"Storing {setting}");
                        SaveProperty(setting, warningAction);
                    }
                }
            }


            if (timer.ElapsedMilliseconds > 1)
            {
                logger.InfoFormatted("Save settings took {0:N0} ms", timer.ElapsedMilliseconds);
            }
            return true;
        }

        /// <summary>
        /// Blocks until the store command completes. A failure is reported only when a warning
        /// action was supplied.
        /// </summary>
        static void SaveProperty(IDevicePropertySetting setting, Action<WarningEventArgs> warningAction)
        {
            if (setting.StorePropertyValue().Wait() != CommandHandlerWaitResult.Success &&
                warningAction != null)
            {
                warningAction(new WarningEventArgs(string.Format(ELBELIA.Devices.Properties.Resource.FailedToRefreshFormat,
                    setting.DisplayName)));
            }
        }

        /// <summary>
        /// Refreshes <paramref name="setting"/> and raises a warning event if it fails.
        /// </summary>
        /// <param name="setting">setting we we are refreshing the current value of</param>
        /// <param name="raiseWarning">warning action to raise if refresh fails</param>
        /// <returns>true if successful, false otherwise</returns>
        private static bool RefreshProperty(IDeviceProperty setting, Action<WarningEventArgs> raiseWarning)
        {
            // A null query result means no command was issued, so it counts as success and still
            // marks a setting as stored.
            var result = setting.QueryPropertyValue();
            if (result != null && result.Wait() != CommandHandlerWaitResult.Success)
            {
                if (raiseWarning != null)
                {
                    raiseWarning(new WarningEventArgs(string.Format(ELBELIA.Devices.Properties.Resource.FailedToRefreshFormat,
                        setting.DisplayName)));
                }

                return false;
            }

            // if the setting was refreshed successfully that means its current value matches what
            // is in EEPROM so we can flag it as is stored
            var devicePropertySetting = setting as IDevicePropertySetting;
            // IsStored is set only after a successful or skipped query and only for settings.
            // Plain properties have no stored flag.
            if (devicePropertySetting != null)
            {
                devicePropertySetting.IsStored = true;
            }
            return true;
        }


        /// <summary>
        /// Non-recoverable disable events clear IsEnabled before listeners run. Recoverable ones
        /// leave it unchanged, which is why ProcessCanError clears IsEnabled itself.
        /// </summary>
        protected internal override void RaiseDeviceDisabled(DisabledEventArgs args)
        {
            if (!args.Recoverable)
            {
                IsEnabled = false;
            }
            base.RaiseDeviceDisabled(args);
        }

        /// <summary>
        /// Unregisters a VCGModule's commands before the base removes the module. Other module
        /// types go straight to the base.
        /// </summary>
        protected override void RemoveModule(DeviceModule deviceModule)
        {
            (deviceModule as VCGModule)?.UnregisterCommands();
            base.RemoveModule(deviceModule);
        }

        /// <summary>
        /// Registers actuator modules from the CAN addresses seen communicating in the range
        /// assigned to the DSP module's row. Each one gets status Present, so new ones start
        /// disabled and existing ones keep their state.
        /// </summary>
        private void InvalidateCommunicatingModules()
        {
            // When any module is in boot loader, the method waits half a second before reading the
            // communicating addresses, so other boot-loader modules can also appear.
            if (GetHardwareModules()
                .OfType<VCGHardwareModule>()
                .Any(module => module.IsInBootLoader))
            {
                Logger.Warn("Detected a module in boot loader mode, delaying to ensure we detect all boot loader modules");
                Thread.Sleep(500);
            }
            // Example: a DSP address whose low nibble is 2 gives actuator addresses 66 to 73 (0x42
            // to 0x49).
            var rowAddress = DspModule.Address.GetLowNibble();
            var actuatorModuleBaseAddress = 64 + rowAddress;
            var actModuleMaxAddress = actuatorModuleBaseAddress + 7;
            Logger.Debug("Invalidating Communicating modules.");
            foreach (var address in CommandProcessor.CanPort.CommunicatingAddresses.Where(a => a >= actuatorModuleBaseAddress && a <= actModuleMaxAddress))
            {
                // The module id is the address's low nibble plus one. For example, address 0x43
                // gives module 4. The previous status recorded by diagnostics for that id is
                // passed along.
                var actuatorModuleId = address.GetLowNibble() + 1;
                AddOrCreateActuatorHardwareModule(new ActuatorModuleStatus(actuatorModuleId, address, ModuleStatus.Present, VcgCommands.H2Diagnostics.GetPrevious(actuatorModuleId)));
            }
        }

        /// <summary>
        /// Marks the device disabled and releases the processor so the firmware installer can take
        /// over the link. It is called right before a firmware-update exception is thrown.
        /// </summary>
        protected void DisableOnFirmwareUpdate()
        {
            IsEnabled = false;
            CommandProcessor.Dispose();
            CommandProcessor = null;
        }

        protected FirmwareVersionRequirement GetFirmwareVersionRequirement(IVCGModule module)
        {
            return GetFirmwareInstaller(module).VersionRequirement;
        }

        /// <summary>
        /// Resets the DSP module, registers the actuator modules it finds, checks firmware unless
        /// that is skipped, and makes sure the gateway heartbeat is operational. A firmware-update
        /// requirement is turned into a DeviceEnableException so EnableDevice rethrows it
        /// unwrapped.
        /// </summary>
        protected virtual void ValidateModules()
        {
            try
            {
                // When a module is already in boot loader, firmware is validated before the reset,
                // so a mismatch can fail the enable without resetting the node first.
                if (DeviceModules.OfType<VCGHardwareModule>().Any(m=>m.IsInBootLoader))
                {
                    Logger.Debug("Performing preliminary firmware validation to avoid un-needed module reset since the version already appears invalid");
                    InvalidateCommunicatingModules();
                    ValidateFirmwareVersions();
                }
                // FailSilently makes NotifyCommandFailed mark a failed reset as ignored without
                // raising an error event. A failure is then only logged below.
                DspModule.ResetNode.FailSilently = true;
                Logger.Debug("ValidateModules:Sending Reset to DSP Module. ");
                var result = DspModule.ResetNode.Send();
                // Waits on the reset command with a 10000 timeout argument. The modules are
                // registered afterwards, whatever the outcome.
                var waitResult = result.WaitOnResult(true, 10000);
                Logger.Debug("ValidateModules:Reset Result Returned.");
                InvalidateCommunicatingModules();

                if (waitResult != CommandHandlerWaitResult.Success)
                {
                    // A Retry result restarts the whole validation, including the preliminary
                    // firmware check and a new reset.
                    if (waitResult == CommandHandlerWaitResult.Retry)
                    {
                        Logger.Info("ValidateModules:Wait Result returned Retry.");
                        ValidateModules();
                        return;
                    }
                    Logger.WarnFormatted("Failed to reset VCG device: {0} {1}", waitResult, result.Exception);
                }
                else
                {
                    Logger.InfoFormatted("Detected gateway node state: {0}", this.NodeState);
                }


                if (!SkipFirmwareValidation)
                {
                    ValidateFirmwareVersions();
                }
                else
                {
                    Logger.Warn("Skipping firmware validation");
                }

                // The heartbeat wait runs without a reset, since the node was just reset. A
                // missing heartbeat ends the enable with a message about firmware and cables.
                if (!NodeState.IsOperational() && !this.WaitForHeartBeat(false))
                {

                    throw new DeviceEnableException(Properties.Resources.VCGDevice_ValidateModules_Failed_to_detect_VCG_heartbeat__Ensure_the_GrainGage_firmware_is_up_to_date_and_the_CAN_cables_are_properly_connected_);
                }
            }
            catch (FirmwareUpdateRequiredException e)
            {
                throw new DeviceEnableException(Properties.Resources.VCGDevice_ValidateModules_Firmware_update_required_, e);
            }
        }

        /// <summary>
        /// When the grain gage type changes, the change is pushed to modules and commands that
        /// monitor it, the actuator names are refreshed, and the typed event is raised, all before
        /// the base raises the general property-changed event. The check is skipped while
        /// VcgCommands is null.
        /// </summary>
        protected override void RaiseDevicePropertyChanged(DevicePropertyChangedEventArgs args)
        {

            if (Equals(VcgCommands, null) == false &&
                Equals(args.Property, VcgCommands.SystemSettings.GrainGageType) && args.NewValue != args.OldValue)
            {
                DevicePropertyChangedEventArgs<GrainGageType> typedArgs = args.ToTypedArgs<GrainGageType>();

                Logger.Info($"Updating actuator names because system type changed to {typedArgs.NewValue} from {typedArgs.OldValue}");
                foreach (IGrainGageTypeMonitor module in this.DeviceModules.OfType<IGrainGageTypeMonitor>())
                {
                    module.OnGrainGageTypeChanged(this, typedArgs);
                }
                foreach (IGrainGageTypeMonitor command in this.VcgCommands.OfType<IGrainGageTypeMonitor>())
                {
                    command.OnGrainGageTypeChanged(this, typedArgs);
                }
                VcgCommands.ActuatorCommands.InvalidateActuatorNames();

                this.RaiseGrainGageTypeChanged(typedArgs);
            }
            base.RaiseDevicePropertyChanged(args);
        }

        protected virtual void ValidateFirmwareVersions()
        {
            try
            {
                foreach (var installer in FirmwareInstallers)
                {
                    // Each installer is asked with an empty module list and the ping timeout.
                    installer.ValidateFirmwareVersionRequirement(new List<IDeviceModule>(), ModulePingTimeout);
                }
            }
            catch (FirmwareUpdateRequiredException e)
            {
                // A required update disables the device and releases the processor before the
                // DeviceEnableException is thrown, so no later command goes out on the old
                // processor.
                Logger.Warn(e.Message);
                DisableOnFirmwareUpdate();
                throw new DeviceEnableException(e.Message, e);
            }
        }
        /// <summary>
        /// Waits the heart beat.
        /// </summary>
        /// <param name="sendReset">True if the module should be reset if the heartbeat is not detected</param>
        /// <returns>True if the heartbeat was detected</returns>
        /// <exception cref="DeviceEnableException"></exception>
        private bool WaitForHeartBeat(bool sendReset = true)
        {
            // Polls the node state every 10 ms. Without sendReset, it gives up after 2500 ms. With
            // sendReset, it sends one DSP reset at that point and returns true as soon as the
            // reset command signals within 2500 ms, otherwise it gives up past 3750 ms in total.
            Stopwatch timer = Stopwatch.StartNew();
            bool reset = false;
            while (!NodeState.IsOperational())
            {
                if (timer.ElapsedMilliseconds > 2500) // give the controller some extra time
                {
                    if (!sendReset)
                    {
                        Logger.WarnFormatted("Failed to detect Gateway heartbeat after {0} ms.", timer.ElapsedMilliseconds);
                        return false;
                    }
                    if (!reset)
                    {
                        Logger.WarnFormatted("Failed to detect Gateway heartbeat after {0} ms.  Sending reset", timer.ElapsedMilliseconds);
                        reset = true;
                        // This wait can use its full 2500 ms, so when it times out the elapsed
                        // time is already past 3750 and the next pass returns false unless the
                        // node became operational in the meantime.
                        if (!DspModule.ResetNode.Send().CommandWaitHandle.WaitOne(2500))
                        {
                            Logger.Warn("Failed to receive heartbeat response after reset issued");
                        }
                        else
                        {
                            return true;
                        }
                    }
                    else if (timer.ElapsedMilliseconds > 3750)// allow extra time on reset
                    {
                        return false;
                    }
                }

                Thread.Sleep(10);
            }
            Logger.InfoFormatted("Gateway node state: {0} detected after {1} ms", this.NodeState, timer.ElapsedMilliseconds);
            return true;
        }



        /// <summary>Resets the data aggregation and counters.</summary>
        protected internal virtual void ResetDataAggregation()
        {
            // Both observers' aggregated data is cleared. The plot, cycle and sub-cycle counters
            // go back to zero and the current observer back to 1, so the next plot start numbers
            // from 1.
            GrainMeasurementAggregator.Reset(1);
            GrainMeasurementAggregator.Reset(2);
            VcgCommands.H2PlotData.Reset();

            CurrentPlot = 0;

            this.CurrentCycle = 0;
            this.CurrentVCGCycle = 0;
            this.CurrentSubCycle = 0;

            CurrentObserver = 1;
        }

        /// <summary>
        /// An Initialize device script takes priority, and its error is thrown as-is, unlike the
        /// glean scripts, whose errors are wrapped. Without a script, the built-in initialization
        /// command runs.
        /// </summary>
        protected void InitializeVCG()
        {
            if (ScriptRunner.HasDeviceScript(DeviceScriptType.Initialize))
            {
                Logger.Debug($"Running initialization script for {GrainGageType} H2");
                Exception error = this.RunDeviceScript(DeviceScriptType.Initialize);
                if (error != null)
                {
                    throw error;
                }
                Logger.Debug("Completed initialiation via script");
            }
            else
            {
                Logger.Info("No initialization script found.  Fallback to VCG command initialization");
                VcgCommands.H2ControlCommands.Initialize();
            }
        }

        protected string HandleInitializationErrors()
        {
            var timer = new Stopwatch();
            // Waits for dialogs still being raised and VCG errors still being handled to finish,
            // polling every 30 ms. The one-minute limit starts with the first pending item, and
            // reaching it only logs before the current error list is read anyway.
            while (PendingUserErrors.Count > 0 || PendingVcgErrors.Count > 0)
            {
                if (!timer.IsRunning)
                {
                    timer.Start();
                    Logger.Warn("There are pending user errors awaiting response");
                }
                if (timer.Elapsed.TotalMinutes > 1)
                {
                    Logger.Error("Timeout awaiting pending user response to initialization errors");
                    break;
                }
                Thread.Sleep(30);
            }
            // The first error is handled unless it is None, in which case the last is used.
            // Example: [None, LowSupplyVoltage] handles LowSupplyVoltage, and an empty list
            // handles None.
            List<H2Errors> vcgErrorIds = VcgCommands.Errors.ErrorIdList;
            H2Errors errorToHandle = vcgErrorIds.Count > 0
                ? (vcgErrorIds.First() == H2Errors.None ? vcgErrorIds.Last() : vcgErrorIds.First())
                : H2Errors.None;

            // With nothing to handle, the result still shows whether earlier errors were ignored,
            // so callers can tell a clean start from one that went ahead with ignored errors.
            if (errorToHandle == H2Errors.None)
            {
                if (IgnoredVcgErrors.Count > 0)
                {
                    Logger.Warn($"{IgnoredVcgErrors.Count} VCG errors are being ignored");
                    return IgnoreErrors;
                }
                Logger.Debug("No errors to handle.");
                return null;
            }
            Logger.Warn($"{vcgErrorIds.Count} errors detected after initialization. First: {errorToHandle}");
            return HandleError(errorToHandle);
        }



        /// <summary>
        /// Error args while their event is being raised, added and removed around the base call in
        /// RaiseErrorOccurred. HandleInitializationErrors waits for it to empty.
        /// </summary>
        protected List<ErrorEventArgs> PendingUserErrors { get; } = new List<ErrorEventArgs>();

        /// <summary>
        /// VCG errors currently inside HandleError. The finally block removes each one, and a
        /// second call for the same error returns IgnoreErrors instead of asking twice.
        /// </summary>
        protected List<H2Errors> PendingVcgErrors { get; } = new List<H2Errors>();

        /// <summary>
        /// VCG errors the user chose to ignore. They stay until DisableDevice clears the list, and
        /// HandleError returns IgnoreErrors for them at once.
        /// </summary>
        protected List<H2Errors> IgnoredVcgErrors { get; } = new List<H2Errors>();

        protected internal override void RaiseErrorOccurred(ErrorEventArgs e)
        {
            // A nested error is still raised. The warning only records that another dialog was
            // already pending.
            if (PendingUserErrors.Count > 0)
            {

                Logger.Warn("Error message " + PendingUserErrors.First()?.Caption + " is already pending when " + e.Caption + " was also raised");
            }

            PendingUserErrors.Add(e);
            base.RaiseErrorOccurred(e);
            PendingUserErrors.Remove(e);
        }

        /// <summary>
        /// Returns null when the error was resolved or needs nothing, IgnoreErrors when it was set
        /// aside or is already being handled, or the result of ConfigureGrainGageType.
        /// Unrecoverable errors throw. The error stays in PendingVcgErrors for the whole call and
        /// is removed in finally, on every return and throw.
        /// </summary>
        public virtual string HandleError(H2Errors error)
        {
            if (IgnoredVcgErrors.Contains(error))
            {
                return IgnoreErrors;
            }
            if (PendingVcgErrors.Contains(error))
            {
                Logger.Warn($"{error} is already pending a response");
                return IgnoreErrors;
            }
            Logger.Debug($"Handling VCG error: {error}");


            PendingVcgErrors.Add(error);
            try
            {
                switch (error)
                {
                    // Ignore records the error as ignored, Retry runs initialization again and
                    // reports success, and any other answer falls through to the fatal case.
                    case H2Errors.InitializeFailed:

                        var reinitializeArgs = new ErrorEventArgs(Devices.VCG.Properties.Resources.H2GrainGage_SetupForCollect_GrainGage_could_not_be_initialized_to_an_operational_state__)
                        {
                            Caption = error.ToDisplayName(),
                            CanRetry = true,
                            CanAbort = true
                        };
                        RaiseErrorOccurred(reinitializeArgs);
                        if (reinitializeArgs.Ignore)
                        {
                            IgnoredVcgErrors.Add(error);
                            return IgnoreErrors;
                        }
                        else if (reinitializeArgs.Retry)
                        {
                            InitializeVCG();
                            return null;
                        }
                        else
                        {
                            // The jump reuses the fatal throw, so the exception text is this
                            // error's display name, not that of InvalidCollectionMode.
                            goto case H2Errors.InvalidCollectionMode;
                        }
                    // Retry hands off to ConfigureGrainGageType, Ignore records the error, and no
                    // answer falls through to the fatal throw.
                    case H2Errors.InvalidGrainGageType:
                    case H2Errors.GrainGageTypeUnconfigured: // intentionally fall through
                        var unconfiguredArgs = new ErrorEventArgs(Properties.Resources.VCGDevice_HandleError_Unconfigured)
                        {
                            Caption = error.ToDisplayName(),
                            CanRetry = true,
                            RetryText = Properties.Resources.VCGDevice_HandleError_Configure_GrainGage_Retry_Text
                        };
                        RaiseErrorOccurred(unconfiguredArgs);
                        if (unconfiguredArgs.Retry)
                        {
                            // the command will invalidate modules the next time the types are refreshed
                            return ConfigureGrainGageType();
                        }
                        else if (unconfiguredArgs.Ignore)
                        {
                            IgnoredVcgErrors.Add(error);
                            return IgnoreErrors;
                        }
                        else
                        {
                            Logger.Warn("Unconfigured GrainGage type was not handled");
                            goto case H2Errors.InvalidCollectionMode;
                        }
                    // With actuator modules known, a firmware update is demanded when a module
                    // exists at the derived address and some actuator fails its version
                    // requirement. Otherwise the user may retry the error handling or carry on
                    // without those modules.
                    case H2Errors.MissingActuatorModule1:
                    case H2Errors.MissingActuatorModule2:
                    case H2Errors.MissingActuatorModule3:
                    case H2Errors.MissingActuatorModule4:
                    case H2Errors.MissingActuatorModule5:
                        if (ActuatorModules.Count > 0)
                        {
                            int moduleAddress = ((int)error - 256 + 64);
                            Logger.Warn($"Actuator module {moduleAddress:X2} is missing");

                            var outOfDateActuators =
                                ActuatorModules.Where(m => !GetFirmwareVersionRequirement(m).IsSatisfiedBy(m.FirmwareVersion.Version)).ToList();
                            if (ActuatorModules.Any(m => m.Address == moduleAddress) && outOfDateActuators.Count > 0)
                            {
                                throw ThrowFirmwareActuatorFirmwareUpdate();
                            }
                            else
                            {
                                Logger.Warn(
                                    $"Failed to detect presence of actuator module with address {moduleAddress:X2}");
                            }
                        }
                        var missingActModuleArgs = new ErrorEventArgs(string.Format(Properties.Resources.VCGDevice_HandleError_Actuator_module_is_missing_for__0___Click_ignore_to_connect_anyway__However__you_will_be_unable_to_Harvest_in_this_state, GrainGageType))
                        {
                            CanRetry = true,
                        };
                        RaiseErrorOccurred(missingActModuleArgs);
                        if(missingActModuleArgs.Retry)
                        {
                            // The error leaves the pending list before re-running, because
                            // HandleInitializationErrors waits while that list is non-empty and
                            // would otherwise wait out its full minute.
                            PendingVcgErrors.Remove(error);
                            return HandleInitializationErrors();
                        }
                        else 
                        {
                            Logger.Info("Ignoring missing actuator modules");
                            IgnoredVcgErrors.Add(error);
                            return IgnoreErrors;
                        }
                    // Incompatible actuator modules always go to the firmware path, which throws.
                    case H2Errors.ActuatorModule1Incompatible:
                    case H2Errors.ActuatorModule2Incompatible:
                    case H2Errors.ActuatorModule3Incompatible:
                    case H2Errors.ActuatorModule4Incompatible:
                    case H2Errors.ActuatorModule5Incompatible:
                        throw ThrowFirmwareActuatorFirmwareUpdate();
                    case H2Errors.None:
                        return null;
                    // A missing EM2 sensor is only a warning, raised for types other than ELWS and
                    // with no warning for ELWS, and connecting continues.
                    case H2Errors.MissingEM2:
                        {
                            if (!GrainGageType.Equals(GrainGageType.ELWS))
                            {
                                var warningArgs = new WarningEventArgs(Properties.Resources.VCGDevice_HandleError_EM2_Moisture_Sensor_Not_Connected_)
                                {
                                    Severity = Severity.SmallWaring,
                                    Caption = Properties.Resources.VCGDevice_HandleError_Missing_Moisture_Sensor_Caption,
                                    WarningCode = 516,
                                };
                                RaiseWarningOccurred(warningArgs);
                            }
                            return null;
                        }
                    // These errors end the connection attempt with the error's display name.
                    case H2Errors.InvalidCollectionMode:
                    case H2Errors.ExcessVibration:
                    case H2Errors.LowSupplyVoltage:
                    case H2Errors.PowerSupplyLowSpike:
                    case H2Errors.HighSupplyVoltage:
                        throw new DeviceEnableException(error.ToDisplayName());

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            finally { PendingVcgErrors.Remove(error); }
        }

        /// <summary>
        /// Refreshes legacy versions and decides the outcome. With no actuator modules it throws
        /// NotSupportedException. If none is out of date it returns a DeviceEnableException, which
        /// the callers' throw statements raise. Otherwise the device is disabled first, then
        /// NotSupportedException is thrown for differing requirements, or
        /// FirmwareUpdateRequiredException for the shared requirement.
        /// </summary>
        private Exception ThrowFirmwareActuatorFirmwareUpdate()
        {
            // Technically there might be multiple firmware version requirements present but virtually impossible
            // This selects the first infringing actuator module
            var outOfDateActuators = ActuatorModules.Where(m => !GetFirmwareVersionRequirement(m).IsSatisfiedBy(m.FirmwareVersion.Version)).ToList();
            // Modules with no version or major version 0 are queried again the legacy way. The
            // list is then rebuilt from the refreshed versions.
            foreach (var module in outOfDateActuators.Where(m => m.FirmwareVersion == null || m.FirmwareVersion.Version.Major == 0))
            {
                module.FirmwareInfo.RetrieveFirmwareVersionLegacy().Wait();
            }
            outOfDateActuators = ActuatorModules.Where(m => !GetFirmwareVersionRequirement(m).IsSatisfiedBy(m.FirmwareVersion.Version)).ToList();
            if (ActuatorModules.Count == 0)
            {
                throw new NotSupportedException();
            }
            if (outOfDateActuators.Count == 0)
            {
                return new DeviceEnableException("Actuator module firmware satisfies the requirement, but the module could not be used.");
            }
            // The device is disabled before the requirement count is checked, so the
            // NotSupportedException path below also leaves it disabled.
            DisableOnFirmwareUpdate();
            if (outOfDateActuators.Select(GetFirmwareVersionRequirement).Distinct().ToArray().Length > 1)
            {
                throw new NotSupportedException();
            }
            // At least one module is out of date at this point, so First finds it.
            var installer = outOfDateActuators.Select(GetFirmwareInstaller).First();
            throw new FirmwareUpdateRequiredException(installer,
                outOfDateActuators.Cast<IDeviceModule>().ToList(),
                installer.VersionRequirement.RequiredVersion);
        }

        /// <summary>Raises the grain measurment started event</summary>
        protected virtual void RaiseGleanStart()
        {
            GleanStarted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Raises the grain measurement stopped event</summary>
        protected virtual void RaiseGleanStopped()
        {
            GleanStopped?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Handles detected issues with the script files.</summary>
        protected virtual void NotifyResults(List<ScriptValidationItem> scriptLoadResults)
        {
            foreach (var loadItem in scriptLoadResults)
            {
                switch (loadItem.Result)
                {
                    case ScriptValidationResult.Valid:
                        // Nothing to do here
                        break;
                    case ScriptValidationResult.InvalidContent:
                        RaiseWarningOccurred(new WarningEventArgs(string.Format(Properties.Resources.VCGDevice_NotifyResults__0__contain_issue__invalid_content__and_was_archived_under__Old__, loadItem.ScriptName)));
                        break;
                    case ScriptValidationResult.MissingContent:
                        RaiseWarningOccurred(new WarningEventArgs(string.Format(Properties.Resources.VCGDevice_NotifyResults__0__contain_issue__missing_required_content__, loadItem.ScriptName, loadItem.ScriptPath)));
                        break;
                    case ScriptValidationResult.Empty:
                        RaiseWarningOccurred(new WarningEventArgs(string.Format(Properties.Resources.VCGDevice_NotifyResults__0__contains_issue__empty_content__and_was_replaced_with_default_, loadItem.ScriptName)));
                        break;
                    case ScriptValidationResult.Dynammic:
                        // Nothing todo here
                        break;
                    case ScriptValidationResult.ExtraContent:
                        // Nothing todo here
                        break;
                    case ScriptValidationResult.CommentsOnly:
                        // Nothing todo here
                        break;
                    case ScriptValidationResult.InvalidSettingReference:
                        // Nothing todo here
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        protected virtual void OnVCGPlotStart(object sender, VCGCycleEventArgs args)
        {
            // Incremented for every plot start, whichever observer raised it, so two observers
            // each starting a plot advance the counter by two.
            Interlocked.Increment(ref _currentPlot);

            // Only observer 1 resets the cycle counter. Each observer's cycle data is cleared when
            // its own plot starts.
            if (args.Observer == 1)
            {
                CurrentVCGCycle = 0;
            }
            GrainMeasurementAggregator.Reset(args.Observer, GrainGageDataType.Cycle);
        }

        protected virtual void OnVCGPlotComplete(object sender, VCGCycleEventArgs args)
        {
            Logger.Debug($"VCG plot Complete {CurrentPlot} cycle: {CurrentCycle} sub-cycle: {CurrentSubCycle} observer: {args.Observer}");
        }

        protected virtual void OnVCGCycleStart(object sender, VCGCycleEventArgs args)
        {
            // Only observer 1 advances the cycle counter, while the sub-cycle counter and the
            // observer's sub-cycle data are reset for any observer.
            if (args.Observer == 1)
            {
                CurrentVCGCycle++;
            }
            Logger.Info($"Starting cycle {CurrentVCGCycle} on observer {args.Observer} plot {CurrentPlot} flush: {args.IsFlush}");
            CurrentSubCycle = 0;
            GrainMeasurementAggregator.Reset(args.Observer, GrainGageDataType.SubCycle);
        }

        protected virtual void OnVCGCycleComplete(object sender, VCGCycleEventArgs args)
        {
        }

        protected virtual void OnVCGSubCycleStart(object sender, VCGCycleEventArgs args)
        {
            // Counts sub-cycles for any observer since the last cycle start. AwaitDataReceived
            // uses this counter's plot and cycle partners to build sub-cycle sync values.
            CurrentSubCycle++;
            int observer = args.Observer;
            bool isFlush = args.IsFlush;
            Logger.Info($"VCG Sub cycle {CurrentSubCycle} for observer {observer} started. Flush: {isFlush}");
        }

        protected virtual void OnVCGSubCycleComplete(object sender, VCGCycleEventArgs args)
        {
            int observer = args.Observer;
            bool isFlush = args.IsFlush;
            // if we join an already started plot, a sub cycle start notification
            // will never be raised to increment the cycle counter
            if (CurrentSubCycle == 0)
            {
                CurrentSubCycle++;
            }
            int cycle = CurrentSubCycle;
            Logger.Info($"VCG Sub cycle {cycle} completed observer {observer} flush: {isFlush} plot: {CurrentPlot} cycle: {CurrentCycle}");
        }

        protected async Task AwaitDataReceivedAsync(GrainGageDataType type, int counter)
        {
            // Waits on observer 1 by default.
            await AwaitDataReceivedAsync(type, counter, 1);
        }
        protected async Task AwaitDataReceivedAsync(GrainGageDataType type, int counter, int observer)
        {
            // Runs the blocking wait on the thread pool and only logs exceptions, so the returned
            // task completes normally even when the wait failed.
            await Task.Run(() =>
            {
                try
                {
                    AwaitDataReceived(type, counter, observer);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Blocks until every required handler of this data type reports the sync value built from
        /// the counters. The timeout applies only once the matching plot, cycle or sub-cycle phase
        /// has ended. After 1250 ms an error lets the user retry, which restarts the timer, or give
        /// up.
        /// </summary>
        protected internal virtual void AwaitDataReceived(GrainGageDataType type, int expectedCounter, int observer)
        {
            if (expectedCounter <= 0)
            {
                Logger.Error($"{Name} Expected {type} counter was {expectedCounter}.");
            }
            Stopwatch timer = Stopwatch.StartNew();
            // Built from expectedCounter together with CurrentPlot and CurrentVCGCycle, so those
            // counters must already reflect the data being awaited.
            int syncValue = this.GetSyncValueToAwait(type, expectedCounter);
            Logger.Info($"Waiting for {type} {expectedCounter} ({syncValue:X2}) data");

            // Observer 1 is expected while the right side is inactive and observer 2 while it is
            // active. A mismatch is only logged and the wait goes on.
            if ((observer == 1 && VcgCommands.H2StateInfo.IsRightActive) || (observer == 2 && !VcgCommands.H2StateInfo.IsRightActive))
            {
                Logger.Warn($"Observer {observer} does not match firmware status.");
            }
            // Stays null until an outstanding handler is seen, so the first pass checks at once
            // without sleeping.
            PlotDataHandler lastDataHandler = null;
            long lastWaitNotification = timer.ElapsedMilliseconds;

            // The loop waits until all required handlers are notified and then gives one additional grace period.
            // After the grace time has elapsed and no new outstanding data is available, we return.
            while (true)
            {
                // if we still have outstanding data types to wait on, sleep for a bit
                if (lastDataHandler != null)
                {
                    Thread.Sleep(30);
                }

                // get data handlers that are outstanding
                PlotDataHandler outstandingDataHandler = VcgCommands.H2PlotData.Handlers
                    .Where(h => h.DataType == type && h.Required)
                    .FirstOrDefault(h => h.SyncValue != syncValue);

                // if there is no outstanding data handler, get out of loop
                if (outstandingDataHandler == null)
                {
                    // Reached once no required handler differs from the sync value. This includes
                    // the first pass when the data is already present.
                    if (lastDataHandler != null)
                    {
                        Logger.Debug($"Received last required {type} {expectedCounter} data: {lastDataHandler.Name}");
                    }

                    Logger.Debug($"Received {type} {expectedCounter} ({syncValue:X2}) data after {timer.ElapsedMilliseconds} ms");

                    // Both branches leave the loop. Finishing in under 40 ms only adds a warning
                    // that questions when the wait was started.
                    if (timer.ElapsedMilliseconds >= 40)
                    {
                        break;
                    }
                    Logger.Warn($"Didn't wait very long for for {type} data {syncValue:X2}. Are you sure the await data is being performed at the correct time");
                    break;
                }
                // Remembered so the next pass sleeps first and the progress log can name the
                // handler.
                lastDataHandler = outstandingDataHandler;

                // check to see if we should log a notification about not detecting data from outstanding data handlers
                if (timer.ElapsedMilliseconds - lastWaitNotification > 500)
                {
                    lastWaitNotification = timer.ElapsedMilliseconds;
                    var msg =
                        $"Still waiting for {lastDataHandler.Name} on {type} {expectedCounter} ({syncValue:x2}). Current: {lastDataHandler.SyncValue:X2}";
                    // Progress is logged at most once per 500 ms, at warning or debug level
                    // depending on the elapsed seconds and the collection mode.
                    if (timer.Elapsed.Seconds > 10 && CollectionMode != CollectionMode.Glean)
                    {
                        Logger.Warn(msg);
                    }
                    else
                    {
                        Logger.Debug(msg);
                    }
                }

                // check to see if the actual counter has been reset
                switch (type)
                {
                    // While the matching phase flag says the plot, cycle or sub-cycle is still
                    // running, the loop continues and skips the timeout. Plot uses the right or
                    // left flag by observer. The timer keeps running, so once the flag clears
                    // after 1250 ms the timeout error comes on that same pass.
                    case GrainGageDataType.Plot:
                        if ((observer == 2) ? VcgCommands.H2StateInfo.IsRightPlotStarted : VcgCommands.H2StateInfo.IsLeftPlotStarted)
                        {
                            continue;
                        }
                        break;
                    case GrainGageDataType.Cycle:
                        if (VcgCommands.H2StateInfo.IsCycleStarted)
                        {
                            continue;
                        }
                        break;
                    case GrainGageDataType.SubCycle:
                        if (VcgCommands.H2StateInfo.IsSubCycleStarted)
                        {
                            continue;
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("type", type, null);
                }

                // See if we need to give up waiting
                if (timer.ElapsedMilliseconds >= 1250)
                {
                    Logger.Warn($"Not all the {type} data handlers ({outstandingDataHandler.Name}) have received data for counter value {expectedCounter} after {timer.ElapsedMilliseconds} ms");
                    // A disabled device stops waiting without showing the timeout error.
                    if (!IsEnabled)
                    {
                        break;
                    }
                    var args = new ErrorEventArgs(string.Format(Properties.Resources.VCGDevice_AwaitDataReceived__0__data_has_not_been_received, outstandingDataHandler.Name ?? type.ToString()))
                    {
                        Caption = string.Format(Properties.Resources.VCGDevice_AwaitDataReceived_Timeout_awaiting__0__data, type),
                        CanRetry = true
                    };
                    // The handler's Retry choice decides whether to wait another 1250 ms. Any
                    // other choice ends the wait with the data still missing.
                    RaiseErrorOccurred(args);
                    if (!args.Retry)
                    {
                        // only try once
                        break;
                    }
                    // Hrel408 - The retry logic on wait results is handled in the RaiseErrorOccurred Method.
                    // This retry logic cannot be removed because it is applied only when retry is requested
                    // from device scripts.
                    // Note: The retry error message is not shown to the user when the error occurs inside
                    // RaiseErrorOccurred.
                    else
                    {
                        Logger.Warn($"Retry await {type} data received");
                        timer.Restart();
                    }
                }
            }

            if (timer.ElapsedMilliseconds > 2)
            {
                Logger.Info($"Took {timer.ElapsedMilliseconds} ms to await {type} {expectedCounter} data, CurrentCycleCounter {CurrentCycle}");
            }
            // Unlike the loop, this final check includes handlers that are not required, so
            // optional data still missing is logged at debug level.
            PlotDataHandler missingHandlers = VcgCommands.H2PlotData.Handlers.Where(h => h.DataType == type).FirstOrDefault(h => h.SyncValue != syncValue);
            if (missingHandlers != null)
            {
                Logger.Debug($"There is still outstanding {type} data: {missingHandlers.Name}");
            }
        }

        /// <summary>
        /// Builds the sync value that each handler of the type must report for the awaited counter.
        /// Plot uses the counter itself, and cycle and sub-cycle values also pack the current plot
        /// and cycle counters.
        /// </summary>
        private int GetSyncValueToAwait(GrainGageDataType type, int expectedCounter)
        {
            VcgCommands.H2PlotData.Handlers.Where(h => h.DataType == type && h.Required).Max(h => h.SyncValue);
            int syncValueToWaitFor;
            switch (type)
            {
                case GrainGageDataType.Plot:
                    syncValueToWaitFor = expectedCounter;
                    break;
                case GrainGageDataType.Cycle:
                    // Cycle sync is the cycle frames' bytes 6-7 read little-endian, as the cycle
                    // handlers store it: the cycle counter (byte 7) in bits 8-15 and the plot
                    // counter, truncated to one byte, in bits 0-7. Example: plot 300 (0x12C) and
                    // cycle 5 give 0x052C.
                    syncValueToWaitFor =
                        (expectedCounter << 8) +
                        (byte) CurrentPlot;
                    break;
                case GrainGageDataType.SubCycle:
                    // Sub-cycle sync packs the plot's low nibble into bits 12-15, the VCG cycle's
                    // low nibble into bits 8-11 and the counter into the low bits. Example: plot
                    // 300 (byte 0x2C), cycle 5 and sub-cycle 3 give 0xC503.
                    syncValueToWaitFor =
                        (((byte) CurrentPlot).GetLowNibble() << 12) +
                        (((byte) CurrentVCGCycle).GetLowNibble() << 8) + expectedCounter;
                    break;
                // Only Plot, Cycle and SubCycle have a sync layout, so any other type throws.
                default:
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
            return syncValueToWaitFor;
        }
    }
}
