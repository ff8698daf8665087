/*
 * Adds SCiO sensor support on top of the H2 grain gauge, plus a validator that limits which
 * GrainGageType values a property accepts. After settings refresh, the gauge decides whether SCiO
 * is required and, if so, resets, connects and pre-loads the sensor. During a cycle, each
 * sub-cycle start asserts an Evac cycle lock and watches the top gate; when the gate starts
 * closing, a scan runs in the background and may loop through user-prompted retries.
 * OnDataReceived then blocks until that scan task finishes and clears the lock. _internalLocks,
 * _scioScanTask and _scioScanRetrying are the state these paths share, so the order sub-cycle
 * start, gate closing, data received is assumed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Scio;
using ELBELIA.Devices.Scio.Api;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Devices.VCG.Scio;
using JS.Common;

namespace ELBELIA.Devices.VCG
{
    /// <summary>
    /// Validates and coerces GrainGageType property values: Unknown and undefined values are
    /// rejected, and Coerce falls back to Classic when conversion fails.
    /// </summary>
    public class GrainGageTypeValidator : DevicePropertyValueValidator
    {
        public GrainGageTypeValidator()
            : base(typeof(GrainGageType))
        {
        }

        /// <summary>
        /// Any failure here, including the exception thrown inside the try, is caught below and
        /// rethrown as a PropertyValueValidationException, so callers only ever see that type.
        /// </summary>
        protected override void ValidateValue(object value)
        {
            try
            {
                // The value is reassigned to its converted form so the checks below compare enum
                // values rather than the raw input; a failed conversion lands in the catch.
                value = Convert.ChangeType(value, typeof(GrainGageType));
                // Equals compares the boxed enum, so Unknown is rejected even though it is a
                // defined member.
                if (Equals(value, GrainGageType.Unknown) || !Enum.IsDefined(typeof(GrainGageType), value))
                    throw new PropertyValueValidationException(
                        string.Format(
                            Properties.Resources.GrainGageTypeValidator_ValidateValue_The_GrainGage_type__0__is_currently_not_supported_in_this_version_,
                            Convert.ToInt32(value)));
            }
            catch (Exception e)
            {
                throw new PropertyValueValidationException(e.Message, e);
            }
        }

        /// <summary>
        /// Tries an existing enum first, then a string parse, then a general conversion, and
        /// returns Classic as a last resort instead of throwing.
        /// </summary>
        public override object Coerce(object value)
        {
            if (value is GrainGageType)
                return value;
            if (value is string)
            {
                GrainGageType gageType;
                // The TryParse result is ignored; on failure gageType keeps the enum's default
                // value, and the IsDefined check below decides whether that value is returned.
                Enum.TryParse((string) value, out gageType);
                // Numeric strings also parse, but they are kept only when they name a defined
                // member; anything else falls through to the conversion attempt below.
                if (Enum.IsDefined(typeof(GrainGageType), gageType))
                    return gageType;
            }

            try
            {
                var convertedvalue = Convert.ChangeType(value, typeof(GrainGageType));
                return convertedvalue;
            }
            catch (Exception)
            {
                // Any conversion error yields Classic, so Coerce never throws.
                return GrainGageType.Classic;
            }
        }
    }

    /// <summary>
    /// SCiO-capable gauge: extends the H2 gauge with a ScioModule, a setting that can switch SCiO
    /// off, and the scan, lock and retry handling tied to the top gate.
    /// </summary>
    public class H3GrainGage : H2GrainGage, IH3GrainGage, IConstituentDataProvider, IScioDevice
    {
        /// <summary>
        /// Used both as the device name passed to the base constructor and as the Name override.
        /// </summary>
        public const string H3GrainGageName = "H3GrainGage";

        /// <summary>
        /// The internal timeout in ms after the retry completes to allow the evac to complete before resuming the script.
        /// This should be replaced by signalling started/completed from the SCiO retry process.
        /// </summary>
        private const int TimeoutAfterRetry = 10000;

        /// <summary>
        /// Passed to TryConnect as maxAttempts; together with the 5000 ms interval below, it bounds
        /// how long enabling waits for the sensor.
        /// </summary>
        private const int ScioMaxConnectRetries = 4;
        private const int ScioConnectRetryInterval = 5000;
        /// <summary>
        /// Lock bits OR'd into every InvalidateCycleLock call; holds Evac while a scan is pending
        /// and None otherwise.
        /// </summary>
        private CycleLock _internalLocks;
        /// <summary>
        /// Set when the top gate starts closing and cleared in OnDataReceived once it has been
        /// waited on.
        /// </summary>
        private Task _scioScanTask;
        /// <summary>
        /// True while a failed scan is being retried, which makes OnDataReceived keep waiting past
        /// its timeout instead of throwing.
        /// </summary>
        private bool _scioScanRetrying = false;

        /// <summary>
        /// Top gate actuator, looked up lazily and cached so the same instance is subscribed and
        /// unsubscribed.
        /// </summary>
        private ActuatorCommands _topGate;

        public H3GrainGage(string configurationRoot, string deviceRoot,
            IDeviceLoggerProvider loggerProvider = null)
            : base(configurationRoot, deviceRoot, H3GrainGageName, loggerProvider)
        {
            // Registered as a system setting; when true, IsSCiOSensorRequired returns false and
            // sub-cycles skip the scan.
            DisableScioCommunication = RegisterSetting<bool>(nameof(DisableScioCommunication),
                "Disable SCiO Communication", "Disable Melbevo SCiO integration. This is used when the scio scan and data capture will happen external of Melbevo. (Used in Rare conditions).", DeviceProperties.VCGPropertyGroups.SystemSettings);

            DisableScioCommunication.Advanced = true;
            

            // The module is created and added during construction, so ScioModule is set before any
            // enable, collect or scan path runs.
            ScioModule = new ScioModule(this);
            AddModule(this.ScioModule);
        }

        
        /// <summary>
        /// Returns an empty list instead of null when there is no module.
        /// </summary>
        public IReadOnlyList<DeviceProperty> ConstituentDataSourceProperties => ScioModule?.ConstituentDataSourceProperties ?? new List<DeviceProperty>();

        public DeviceSetting<bool> DisableScioCommunication { get; private set; }

        public bool IsScioCommunicationDisabled
        {
            get => this.DisableScioCommunication.Value;
            set => this.DisableScioCommunication.SetValue(value);
        }

        public override string Name => H3GrainGageName;
        /// <summary>
        /// Get the Visual Grain Scio Module
        /// </summary>
        public ScioModule ScioModule { get; protected set; }

        /// <summary>Runs the SCiO self-test's step changes on the thread the gauge was made on.</summary>
        public DeviceDispatcher Dispatcher { get; } = new DeviceDispatcher();


        /// <summary>
        /// Turns off H2 moisture control when the moisture curve is SCiO-based, before the base
        /// calibration cycle starts.
        /// </summary>
        public override void RunCalibrationCycle()
        {
            Commands.H2ControlCommands.MoistureDisable = Commands.MoistureCurve.IsScio;
            base.RunCalibrationCycle();
        }

        /// <summary>
        /// Merges the caller's lock with this class's own locks, so a pending SCiO Evac lock is
        /// never dropped by base-class invalidations.
        /// </summary>
        protected override void InvalidateCycleLock(CycleLock internalLockState = CycleLock.None)
        {
            base.InvalidateCycleLock(internalLockState | _internalLocks);
        }

        protected override string GetDisplayName()
        {
            return "H3 GrainGage";
        }

        protected override bool EnableDevice()
        {
            // The license check comes first, so a missing license stops enabling before any state
            // is reset or base enabling runs.
            if (!H3LicenseManager.Validate(this.Logger))
                throw new DeviceEnableException("A valid Melbevo H3 license is required to enable H3 features.");
            this._internalLocks = CycleLock.None;
            return base.EnableDevice();
        }

        protected override void DisableDevice()
        {
            // Base disabling runs before the SCiO properties are unregistered.
            base.DisableDevice();
            this.ScioModule.UnRegisterScioModuleProperties();
        }

        /// <summary>
        /// Pre-collect setup
        /// - Configure moisture measurement
        /// - Register the SciO data sources for collection
        /// </summary>
        /// <param name="collectionMode"></param>
        protected override void StartCollection(CollectionMode collectionMode)
        {
            // Decided from the moisture sensor type reported by the system info, not from the
            // DisableScioCommunication setting.
            var scioSensorAttached = Commands.SystemInfo.MoistureSensorType == MoistureSensorType.SCiO;

            if (scioSensorAttached)
            {
                // Since SCIO takes over the moisture measurement
                // we want to ensure that the GrainMeasurement Aggregator
                // aggregates the moisture device
                GrainMeasurementAggregator.AddAggregatedProperty(Moisture, AggregationMode.Average);
            }
            else
            {
                GrainMeasurementAggregator.RemoveAggregatedProperty(Moisture);
            }

            // Example: Moisture enabled and SCiO attached gives !true || true = true, so H2
            // moisture control is off whenever SCiO is the moisture source.
            Commands.H2ControlCommands.MoistureDisable = !Moisture.IsEnabled || scioSensorAttached;
            base.StartCollection(collectionMode);
        }

        public override void StopCollection()
        {
            var scioSensorAttached = Commands.SystemInfo.MoistureSensorType == MoistureSensorType.SCiO;
            var topGate = _topGate;
            // Unsubscribes in case the gate never moved from Open to Closing and so never removed
            // the handler itself.
            if (scioSensorAttached && topGate != null)
            {
                topGate.VcgActuatorStateChanged -= TopGateOnVcgActuatorStateChanged;
            }

            base.StopCollection();
        }

        /// <summary>
        ///  Wait for execute scio scan when data has been received.
        /// We can't make this an internal lock because we need it to block.
        /// No board comms are needed, so blocking is OK.  If it ever needs to talk to hardware we'll need to make it a lock.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="observer"></param>
        /// <exception cref="ScioDeviceException">Timeout occurred awaiting SCiO scan data. Waited 5 mins and not retrying.</exception>
        protected override void OnDataReceived(GrainGageDataType type, int observer)
        {
            if (_scioScanTask != null)
            {
                try
                {
                    // Waits in 5-minute (300000 ms) steps; while a retry is in progress it keeps
                    // looping, otherwise the first timeout throws.
                    while (_scioScanTask != null && !_scioScanTask.Wait(300000))
                    {
                        if (_scioScanRetrying)
                        {
                            continue;
                        }

                        throw new ScioDeviceException(
                            $"Timeout occurred awaiting SCiO scan data. Waited 5 mins and not retrying.");
                    }
                }
                finally
                {

                    // The finally block clears the lock and the task even when the wait throws, so
                    // a timed-out scan cannot leave Evac locked.
                    this.Logger.Debug($"On Data Recieved Clearing Evac Cycle Lock.");
                    this._internalLocks = CycleLock.None;
                    // ensure the task has not been disposed
                    _scioScanTask = null;
                    InvalidateCycleLock(this._internalLocks);
                }
            }

            // Base data handling runs only after any pending scan has finished or failed.
            base.OnDataReceived(type, observer);
        }

        /// <summary>
        /// Core logic for determining if SCiO modules are enabled
        /// - Connect Module
        /// </summary>
        protected override void OnRefreshSettingsComplete()
        {
            // A DeviceEnableException thrown by the type check or by connecting propagates out of
            // the settings refresh.
            if (this.IsSCiOSensorRequired())
            {
                this.ConnectScioModule();
            }
        }

        public override void SetupForCollect()
        {
            base.SetupForCollect();

            // SCiO properties are unregistered after base setup whenever SCiO is not required.
            if (!IsSCiOSensorRequired())
            {
                ScioModule.UnRegisterScioModuleProperties();
            }
        }

        /// <summary>
        /// Checks if the Scio module should be required based on configured conditions
        /// </summary>
        /// <returns></returns>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <exception cref="DeviceEnableException"></exception>
        private bool IsSCiOSensorRequired()
        {
            // && binds tighter than ||: true when SCiO is disabled, or when the sensor is not SCiO
            // and the device is enabled. Example: not disabled, NotConnected, enabled gives false
            // || true, so it warns and returns false.
            if (DisableScioCommunication.Value
                || Commands.SystemInfo.MoistureSensorType != MoistureSensorType.SCiO && IsEnabled)
            {
                Logger.Warn(
                        $"SCiO module is disabled. Detected sensor type: {Commands.SystemInfo.MoistureSensorType}");
                // The "No Moisture sensor" warning is raised only when nothing is connected and
                // SCiO was not switched off on purpose.
                if (Commands.SystemInfo.MoistureSensorType == MoistureSensorType.NotConnected && !DisableScioCommunication.Value)
                    RaiseWarningOccurred(new WarningEventArgs("No Moisture sensor detected.") {Severity = Severity.High});

                return false;
            }

            // Reached only when SCiO is not disabled and either the sensor is SCiO or the device
            // is not yet enabled; unsupported types throw instead of returning false.
            switch (GrainGageType)
            {
                case GrainGageType.Unknown:
                case GrainGageType.Stationary:
                case GrainGageType.ELWS:
                case GrainGageType.Generic:
                    Logger.Error(
                            $"GrainGage type cannot be {GrainGageType} when connecting as an H3");
                    throw new DeviceEnableException(
                            $"GrainGage type '{GrainGageType}' is not supported for H3 GrainGage. Change type or connect as H2 Graingage.");
                case GrainGageType.Single:
                case GrainGageType.Triple:
                case GrainGageType.Twin:
                case GrainGageType.Classic:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException(nameof(GrainGageType), GrainGageType, "Unexpected GrainGage Type");
            }
        }

        private void ConnectScioModule()
        {
            // Blocks on the async validation and unwraps AggregateException, so callers catch the
            // inner DeviceEnableException directly. Rethrowing the inner exception starts a new
            // stack trace for it.
            void InitializeSCiOServiceConnection()
            {
                try
                {
                    this.ValidateSCiOSerialConnection().Wait();
                }
                catch (AggregateException ae)
                {
                    if (ae.InnerException != null)
                        throw ae.InnerException;
                    throw;
                }
            }

            // Only logs; connecting still goes ahead with the existing module.
            if (ScioModule != null)
                Logger.Warn("SCiO module existed previously");

            Logger.Info("Registering SCiO device module.");
            InitializeSCiOServiceConnection();

        }

        /// <summary>
        /// Removes the module from the device before disposing it; the ScioModule property itself
        /// is left unchanged.
        /// </summary>
        private void DisconnectScio()
        {
            var module = this.ScioModule;
            if (module == null)
            {
                Logger.Debug("SCiO module is already disconnected");
                return;
            }

            Logger.Info("Removing SCiO device module.");
            this.RemoveModule(module);
            module.Dispose();
        }

        /// <summary>
        /// Validates the SCiO Scio Module Connection.
        /// This must be called before any attempts to communicate with a SCiO module.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="DeviceEnableException"></exception>
        private async Task ValidateSCiOSerialConnection()
        {
            try
            {
                // Order matters: reset, then connect with retries, and only once connected
                // pre-fetch models and status.
                await this.ScioModule.ResetDevice();
                var isConnected =
                    await this.ScioModule.TryConnect(maxAttempts: ScioMaxConnectRetries,
                        retryIntervalMS: ScioConnectRetryInterval);
                if (isConnected == false)
                    throw new DeviceEnableException(ELBELIA.Devices.Properties.Resource.ScioModule_SensorNotConnectedMessage);

                this.Logger.Debug("Pre-fetching SCiO models");
                await this.ScioModule.UpdateModelInfo();
                await this.ScioModule.UpdateStatus();
            }
            catch (ScioLicenseExpiredException licenseException)
            {
                // License expiry is caught before the general handler, so its message can include
                // the expiry date, formatted as a short date ("d").
                this.Logger.Error(
                    $"Failed to connect to the SCiO sensor. SCiO license expired on {licenseException.ExpirationDate}",
                    licenseException);

                throw new DeviceEnableException(
                    string.Format(ELBELIA.Devices.Properties.Resource.ScioModule_FailedToConnect_LicenseExpiredOn_0_, string.Format("{0:d}",licenseException.ExpirationDate)),
                    licenseException);
            }
            catch (Exception error)
            {
                this.Logger.Error(
                    "Failed to determine if SCiO is connected", error);

                // Builds the message from the module's own ErrorMessage between two resource
                // strings, separated by new lines.
                var errMsg = ELBELIA.Devices.Properties.Resource.ScioModule_FailedToDetermineIfScioSensorConnected + Environment.NewLine +
                             this.ScioModule.ErrorMessage + Environment.NewLine +
                             ELBELIA.Devices.Properties.Resource.ScioModule_MakeSureScioServiceIsRunningMessage;

                throw new DeviceEnableException(
                    errMsg, error);
            }
        }

        /// <summary>
        /// Clean up tasks to enable the scio scan to occur before the grain moves.  
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected override void OnVCGSubCycleStart(object sender, VCGCycleEventArgs args)
        {
            // Base sub-cycle handling runs first; the guard below then skips SCiO work unless
            // moisture, SCiO, a started cycle and a module are all present.
            base.OnVCGSubCycleStart(sender, args);

            // This if has been added for better testability.
            // cannot test underlying conditions in unit test 
            if (!Moisture.IsEnabled || DisableScioCommunication.Value || !Commands.H2StateInfo.IsCycleStarted ||
                Commands.SystemInfo.MoistureSensorType != MoistureSensorType.SCiO || ScioModule == null)
                return;
            
            if (Commands.SystemInfo.MoistureSensorType == MoistureSensorType.SCiO)
            {
                if (_topGate == null)
                {
                    // Looked up once and reused; the handler is attached on each qualifying
                    // sub-cycle and removed when the gate closes or collection stops.
                    _topGate = Commands.ActuatorCommands.Get(ActuatorRole.TopGate);

                }
                _topGate.VcgActuatorStateChanged += TopGateOnVcgActuatorStateChanged;

                // prevent the evac from completing until scio scan is finished.
                this.Logger.Debug($"Asserting EVAC lock while executing SCiO scan");

                // Asserting Evac keeps grain from being evacuated until the scan finishes;
                // ExecuteScioScan or OnDataReceived releases it.
                this._internalLocks = CycleLock.Evac;
                InvalidateCycleLock(this._internalLocks);
            }
        }
        
        /// <summary>
        /// Starts the SCiO scan when the top gate begins closing during a sub-cycle.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TopGateOnVcgActuatorStateChanged(object sender, ValueChangedEventArgs<VCGActuatorState> e)
        {
            this.Logger.Debug($"TopGate state:{e.NewValue},Last:{e.OldValue}, SubCycleStarted:{this.Commands.H2StateInfo.IsSubCycleStarted}");
            // closing is first then closed state.
            if (e.NewValue == VCGActuatorState.Closing && e.OldValue == VCGActuatorState.Open && this.Commands.H2StateInfo.IsSubCycleStarted)
            {
                // The scan is started but not awaited here; OnDataReceived waits on the stored
                // task.
                this._scioScanTask = ExecuteScioScan();
             
                if (_topGate == null)
                {
                    _topGate = Commands.ActuatorCommands.Get(ActuatorRole.TopGate);
                
                }
                // Detaching right after starting limits each sub-cycle to one scan.
                _topGate.VcgActuatorStateChanged -= TopGateOnVcgActuatorStateChanged;

            }
        }

        /// <summary>
        /// Run the scio scan process with the scio api
        /// according to the Melbevo protocol
        /// </summary>
        /// <returns></returns>
        private async Task ExecuteScioScan()
        {
            bool retry = true;
            var didRetry = false;
            while (retry)
            {
                try
                {
                    this.Logger.Debug($"Executing Scio Scan: cycle:{CurrentCycle} subcycle:{CurrentSubCycle}");
                    await this.ScioModule.Scan(this.CurrentCycle, this.CurrentSubCycle);
                    // The chained assignment ends the loop and clears the retrying flag in one
                    // step after a successful scan.
                    retry = this._scioScanRetrying = false;
                }
                catch (ScioScanResultException ex)
                {
                    Logger.Error("SCiO Scan Error.", ex);
                    RaiseWarningOccurred(new WarningEventArgs(ex.Message, ELBELIA.Devices.Properties.Resource.ScioScan_SCiO_Scan_Error) { Severity = Severity.High });
                    // A scan result error is reported as a High-severity warning and is not
                    // retried.
                    retry = false;
                }
                catch (ScioDeviceException ex)
                {
                    var msg = (ex is ScioConnectedDeviceException)
                        ? "SCiO Connect Device Error "
                        : ("Scio Device Error " + ex.Message);
                    this.Logger.Error(msg);

                    // HandleScioScanException decides whether the loop scans again; didRetry stays
                    // true once any retry has happened.
                    retry = await HandleScioScanException(ex);
                    didRetry = didRetry || retry;
                }
                catch (Exception e)
                {
                    Logger.Error($"SCiO scan failed. hresult: {e.HResult}", e);
                    retry = await HandleScioScanException(e);
                    didRetry = didRetry || retry;
                }
            }


            if (didRetry)
            {
                // hack to resume sequence after SCiO retry since the retry is blocking
                this.Logger.Debug($"Asserting PreventScriptTimeout to give evac time to complete after SCIO retry");
                // After a retry, script timeouts are suppressed and a one-shot timer re-enables
                // them after TimeoutAfterRetry (10000 ms). The Infinite period means it fires
                // once, and it disposes itself.
                var control = H2PythonControlModule.H2Control.Get(this, Logger);
                control.PreventScriptTimeout = true;

                Timer timer = null;
                timer = new Timer(obj =>
                {

                    this.Logger.Debug($"Removing PreventScriptTimeout");
                    control.PreventScriptTimeout = false;

                    // ReSharper disable once AccessToModifiedClosure
                    timer.Dispose();
                }, null, TimeoutAfterRetry, Timeout.Infinite);
            }

            // Ensure that we clear the lock
            this.Logger.Debug($"Removing EVAC lock after completing SCiO scan");
            // Reached whether the scan succeeded, gave a result error or was ignored, so the Evac
            // lock is released for all of these outcomes.
            this._internalLocks = CycleLock.None;
            InvalidateCycleLock(this._internalLocks);
        }

        /// <summary>
        /// Handle a SCIO Scan exception.  Determine if retry should be allowed and return if retried.
        /// </summary>
        /// <param name="ex"></param>
        private async Task<bool> HandleScioScanException(Exception ex)
        {
            // Defaults to true, so the caller scans again unless the user chooses Ignore.
            var didretry = true;
            // Retry the Scan after disconnecting.
            var retrieveResponse = await this.ScioModule.TryRetryConnect();
            var response = retrieveResponse?.Item1;
            var error = retrieveResponse?.Item2;
            if (response?.ScioIsConnected == false)
            {
                // Set before prompting, so OnDataReceived keeps waiting while the user decides.
                this._scioScanRetrying = true;

                Logger.Error($"Unable to perform scan, Scio Sensor Scan Failed. response error message: {response.ErrorMessage} exception message: {error?.Message} exception hresult :{error?.HResult}");
                // AbortText is set to the Retry resource and RetryText to Retry with reset, so a
                // plain retry comes through the abort choice and the reset path through Retry.
                var retryArgs = new ErrorEventArgs(
                    Devices.Properties.Resource.Unable_to_perform_scan_Scio_Sensor_Scan_Failed + Environment.NewLine
                                                                                               + response.ErrorMessage
                                                                                               + Environment.NewLine + Environment.NewLine
                                                                                               + Devices.Properties.Resource.Retrying_will_attempt_to_connect_and_scan_again_before_grain_is_evacuated
                                                                                               + Environment.NewLine + Environment.NewLine
                                                                                               + Devices.Properties.Resource.Retry_With_Reset_ShouldOnlyBeUsedIfRetryingHasNotWorkedThisPowerCyclesTheSensorAndThenRetriesTheScan
                                                                                               + Environment.NewLine + Environment.NewLine
                                                                                               + Devices.Properties.Resource.Ignoring_will_allow_GrainGage_to_continue__grain_will_be_evacuated_and_all_data_except_NIR_data_will_be_captured, error)
                {
                    CanAbort = true,
                    AbortText = Devices.Properties.Resource.Retry,
                    RetryText = Devices.Properties.Resource.Retry_with_reset
                };
                this.RaiseErrorOccurred(retryArgs);
                // Retry resets the device and recurses. Ignore returns false and clears the
                // retrying flag. Any other choice leaves didretry true, so the scan loop runs
                // again.
                if (retryArgs.Retry)
                {
                    Logger.Debug("SCIO User prompted to Reset and retry.");
                    await this.ScioModule.ResetDevice();
                    didretry = await HandleScioScanException(ex);
                }
                else if (retryArgs.Ignore)
                {
                    this._scioScanRetrying = didretry = false;
                }
            }

            // After a successful reconnect, the active crop is validated before the caller
            // rescans.
            if (response?.ScioIsConnected == true)
            {
                // We have reconnected,  Validate the crop is still available on the sensor.
                await this.ScioModule.ValidateActiveCrop();
            }
            return didretry;
        }


        /// <summary>
        /// Get the port for the Serial connection to make this module return an appropriate device instance.
        /// </summary>
        /// <param name="portName"></param>
        /// <returns></returns>
        protected override ICanPort GetCanPort(string portName = null)
        {
            // Enable the H3SerialCanPort in the event that emulator is not turned on.
            if (!this.EnableEmulator)
            {
                // The H3 serial CAN port is used whenever the emulator is off; the base class then
                // builds the port from it.
                this.CanPortImplementation = new H3SerialCanPort(portName, null, new DefaultCanPortDetector(),
                    LoggerProvider.GetDeviceLogger("CAN"));

            }

            var port = base.GetCanPort(portName);

            // Always report a SCiO moisture sensor when in emulated mode.
            if (port is Emulator.H2.H2GrainGageEmulator emulator)
            {
                // First() throws if the emulator has no EmulatedGatewayModule; its sensor type is
                // forced to SCiO so emulated runs take the SCiO paths.
                var scioEnabled = emulator
                    .Modules
                    .OfType<Emulator.H2.EmulatedGatewayModule>()
                    .First();

                scioEnabled.MoistureSensorType = MoistureSensorType.SCiO;
            }
            

            return port;
        }

        // Expose this for library consumers
        public IScioApiClient ApiClient => this.ScioModule?.ApiClient;

        /// <summary>
        /// True when the H3 is configured to enable scio
        /// and the SCiO module exists.
        /// </summary>
        public bool ScioEnabled => ScioModule != null && !DisableScioCommunication.Value;
    }
}
