namespace ELBELIA.Devices.HM800.Modules
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using System.Threading.Tasks;
    using Commands;
    using DevicePoll;
    using DeviceProperties;
    using ELBELIA.Devices.Commands;
    using ELBELIA.Devices.HM800.Commands.Executors;
    using ELBELIA.Devices.HM800.Commands.Handlers;
    using JS.Common.Units;
    using Properties;
    using Resource = ELBELIA.Devices.Properties.Resource;

    /// <summary>
    /// Ak Analog module.
    /// </summary>
    public class AnalogModule : HM800Module, IMoistureCurveProvider
    {
        #region Public Constants

        /// <summary>
        /// The Absolute Moisture Voltage Property Name.
        /// </summary>
        public const string AbsoluteMoistureVoltagePropertyName = "AbsoluteMoistureVoltage";

        /// <summary>
        /// The accelerometer Eop property name.
        /// </summary>
        public const string AccelerometerEopPropertyName = "AccelerometerEop";

        /// <summary>
        /// The calibration weight property name.
        /// </summary>
        public const string CalibrationWeightPropertyName = "CalibrationWeight";

        /// <summary>
        /// Name of the property for Compensated Test Weight Eop.
        /// </summary>
        public const string CompensatedTestWeightEopPropertyName = "CompensatedTestWeightEop";

        /// <summary>
        /// Name of the property for Compensated Weight Eop.
        /// </summary>
        public const string CompensatedWeightEopPropertyName = "CompensatedWeightEop";

        /// <summary>
        /// The Analog Control Name.
        /// </summary>
        public const string ControlPropertyName = "Control";

        /// <summary>
        /// The em circuit frequency property name.
        /// </summary>
        public const string EMFrequencyPropertyName = "EMFrequency";

        /// <summary>
        /// The em tare frequency property name.
        /// </summary>
        public const string EMTareFrequencyPropertyName = "EMTareFrequency";

        /// <summary>
        /// The em tare voltage property name.
        /// </summary>
        public const string EMTareVoltagePropertyName = "EMTareVoltage";

        /// <summary>
        /// The em test weight property name.
        /// </summary>
        public const string EMTestWeightPropertyName = "EMTestWeight";

        /// <summary>
        /// The em circuit voltage property name.
        /// </summary>
        public const string EMVoltagePropertyName = "EMVoltage";

        /// <summary>
        /// The normalized test weight property name.
        /// </summary>
        public const string GHMTestWeightPropertyName = "GHMTestWeight";

        /// <summary>
        /// The Hopper Delay property name.
        /// </summary>
        public const string HopperDelayPropertyName = "HopperDelay";

        /// <summary>
        /// The Analog module LeftLevelReading property name.
        /// </summary>
        public const string LeftLevelReadingPropertyName = "LeftLevelReading";

        /// <summary>
        /// The Left Level Tare Property Name.
        /// </summary>
        public const string LeftLevelTarePropertyName = "LeftLevelTare";

        /// <summary>
        /// The left level threshold property name.
        /// </summary>
        public const string LeftLevelThresholdPropertyName = "LeftLevelThreshold";

        /// <summary>
        /// The Analog module LevelClearDelay property name.
        /// </summary>
        public const string LevelClearDelayPropertyName = "LevelClearDelay";

        /// <summary>
        /// The level close threshold property name.
        /// </summary>
        public const string LevelCloseThresholdPropertyName = "LevelCloseThreshold";

        /// <summary>
        /// The Analog module level trip Source property name.
        /// </summary>
        public const string LevelTripSourcePropertyName = "LevelTripTrigger";

        /// <summary>
        /// The load cell coefficient 1 property name.
        /// </summary>
        public const string LoadCell1CoefficientPropertyName = "LoadCell1Coefficient";

        /// <summary>
        /// The load cell 1 voltage property name.
        /// </summary>
        public const string LoadCell1VoltagePropertyName = "LoadCell1Voltage";

        /// <summary>
        /// The load cell coefficient 2 property name.
        /// </summary>
        public const string LoadCell2CoefficientPropertyName = "LoadCell2Coefficient";

        /// <summary>
        /// The load cell 2 voltage property name.
        /// </summary>
        public const string LoadCell2VoltagePropertyName = "LoadCell2Voltage";

        /// <summary>
        /// The load cell coefficient 3 property name.
        /// </summary>
        public const string LoadCell3CoefficientPropertyName = "LoadCell3Coefficient";

        /// <summary>
        /// The load cell 3 voltage property name.
        /// </summary>
        public const string LoadCell3VoltagePropertyName = "LoadCell3Voltage";

        /// <summary>
        /// The number of load cells attached.
        /// </summary>
        public const string LoadCellCountPropertyName = "LoadCellCount";

        /// <summary>
        /// The moisture error status property name.
        /// </summary>
        public const string MoistureErrorStatusPropertyName = "MoistureErrorStatus";

        /// <summary>
        /// The Analog Moisture Property Name.
        /// </summary>
        public const string MoisturePropertyName = "AnalogMoisture";

        /// <summary>
        /// The moisture tare voltage property name.
        /// </summary>
        public const string MoistureTareVoltagePropertyName = "MoistureTareVoltage";

        /// <summary>
        /// The moisture tare warning property name.
        /// </summary>
        public const string MoistureTareWarningPropertyName = "MoistureTareWarning";

        /// <summary>
        /// The moisture voltage property name.
        /// </summary>
        public const string MoistureVoltagePropertyName = "MoistureVoltage";

        /// <summary>
        /// The optimization property name.
        /// </summary>
        public const string OptimizationPropertyName = "Optimization";

        /// <summary>
        /// The moisture probe temperature property name.
        /// </summary>
        public const string ProbeTemperaturePropertyName = "ProbeTemperature";

        /// <summary>
        /// The unadjusted Q property value.
        /// </summary>
        public const string QPropertyName = "Q";

        /// <summary>
        /// The clock cycle tare property name..
        /// </summary>
        public const string QTarePropertyName = "QTare";

        /// <summary>
        /// The Analog Right Level Reading Property Name.
        /// </summary>
        public const string RightLevelReadingPropertyName = "RightLevelReading";

        /// <summary>
        /// The right 2 level reading property name
        /// </summary>
        public const string Right2LevelReadingPropertyName = "Right2LevelReading";

        /// <summary>
        /// The Right Level Tare Property Name.
        /// </summary>
        public const string RightLevelTarePropertyName = "RightLevelTare";

        /// <summary>
        /// The right 2 level tare property name
        /// </summary>
        public const string Right2LevelTarePropertyName = "Right2LevelTare";

        /// <summary>
        /// The right level threshold property name.
        /// </summary>
        public const string RightLevelThresholdPropertyName = "RightLevelThreshold";

        /// <summary>
        /// The one G slope and motion voltage property name.
        /// </summary>
        public const string SlopeAndMotion1GVoltagePropertyName = "SlopeAndMotion1GVoltage";

        /// <summary>
        /// The slope and motion compensation enabled property name.
        /// </summary>
        public const string SlopeAndMotionCompensationEnabledPropertyName = "SlopeAndMotionCompensationEnabled";

        /// <summary>
        /// The slope and motion zero G offset property name.
        /// </summary>
        public const string SlopeAndMotionOffsetPropertyName = "SlopeAndMotionOffset";

        /// <summary>
        /// The WeighSystem slope and motion voltage property name.
        /// </summary>
        public const string SlopeAndMotionVoltagePropertyName = "SlopeAndMotionVoltage";

        /// <summary>
        /// The supply voltage property name.
        /// </summary>
        public const string SupplyVoltagePropertyName = "SupplyVoltage";

        /// <summary>
        /// The test weight volume property name.
        /// </summary>
        public const string TestWeightVolumePropertyName = "TestWeightVolume";

        /// <summary>
        /// Name of the property for Uncompensated Test Weight Eop.
        /// </summary>
        public const string UncompensatedTestWeightEopPropertyName = "UncompensatedTestWeightEop";

        /// <summary>
        /// Name of the property for Uncompensated Weight Eop.
        /// </summary>
        public const string UncompensatedWeightEopPropertyName = "UncompensatedWeightEop";

        /// <summary>
        /// The uncompensated weight property name.
        /// </summary>
        public const string UncompensatedWeightPropertyName = "UncompensatedWeight";

        /// <summary>
        /// The weigh time property name.
        /// </summary>
        public const string WeighTimePropertyName = "WeighTime";

        /// <summary>
        /// The weight error status property name.
        /// </summary>
        public const string WeightErrorStatusPropertyName = "WeightErrorStatus";

        /// <summary>
        /// The weight hold off time property name.
        /// </summary>
        public const string WeightHoldOffTimePropertyName = "WeightHoldOffTime";

        /// <summary>
        /// The Analog Weight property Name.
        /// </summary>
        public const string WeightPropertyName = "AnalogWeight";

        /// <summary>
        /// The weight tare property name.
        /// </summary>
        public const string WeightTarePropertyName = "WeightTare";

        /// <summary>
        /// The weight tare warning threshold property name.
        /// </summary>
        public const string WeightTareWarningPropertyName = "WeightTareWarningThreshold";
        
        /// <summary>
        /// The upper limit of the moisture tare warning threshold.
        /// </summary>
        public const double MoistureTareWarningHigh = 2.0;

        /// <summary>
        /// The lower limit of the moisture tare warning threshold.
        /// </summary>
        public const double MoistureTareWarningLow = 0.3;

        #endregion

        #region Private Constants

        private const int LevelDetectThresholdTime = 2000;

        private const int MinimumLevelReadingPollThrottle = 100;

        private const int MinimumMoisturePollThrottle = 1000;

        private const int MinimumWeightPollThrottle = 100;

        private const string MoistureCurveNamePropertyName = "MoistureCurveName";

        #endregion

        #region Private Fields
        private const int WeighTimeHigh = 2000;
        private const int WeighTimeLow = 200;

        private readonly Func<IDeviceCommandResult> _levelFunc;
        private readonly Func<IDeviceCommandResult> _moistureFunc;
        private readonly object _levelDetectGate = new object();
        private readonly Func<IDeviceCommandResult> _settingsFunc;
        private readonly Func<IDeviceCommandResult> _weightFunc;
        private Timer _clearDelayTimer;
        private MoistureCurve _moistureCurve;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalogModule"/> class.
        /// </summary>
        /// <param name="analogCommandExecutor">The analog command executor.</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="ArgumentNullException"><paramref name="analogCommandExecutor"/> is null.</exception>
        public AnalogModule(AnalogCommandExecutor analogCommandExecutor, IDeviceLogger logger)
            : base(analogCommandExecutor, logger)
        {
            // The base constructor has already received the executor by this point. The explicit
            // check still guarantees that CommandExecutor is never null afterwards.
            if (analogCommandExecutor == null)
            {
                throw new ArgumentNullException("analogCommandExecutor");
            }

            CommandExecutor = analogCommandExecutor;

            // Define the command functions for use in register device properties
            _weightFunc = () => { return RetrieveWeightData(default(DeviceCommandCallback)); };
            // Each delegate passes no callback and is used as the refresh function for its group
            // of registered properties.
            _moistureFunc = () => { return RetrieveMoistureData(default(DeviceCommandCallback)); };
            _levelFunc = () => { return RetrieveLevelReadings(default(DeviceCommandCallback)); };
            _settingsFunc = () => { return RetrieveSettings(default(DeviceCommandCallback)); };

            RegisterDiagnosticProperties();
            RegisterSettingProperties();

            RegisterStoreSettingCommand(StoreSettings);
            // Refreshing settings also re-reads the moisture curve and the level readings.
            RegisterRefreshSettingCommand(() => { return RetrieveSettings(default(DeviceCommandCallback)); });
            RegisterRefreshSettingCommand(() => { return RetrieveMoistureCurve(default(DeviceCommandCallback)); });
            RegisterRefreshSettingCommand(() => { return RetrieveLevelReadings(default(DeviceCommandCallback)); });

            // by default the weigh system module will poll at the minimum interval for weight, 
            // moisture and level readings, so we don't have to do any polling. 
            //  RegisterCommandDevicePropertyPoller. The thottle count is set here and never modified in
            //   case polling is turned on for another property by setting back to default.
            WeightPollThrottle = 100;
            // These setters clamp to their minimums. They must run after
            // RegisterDiagnosticProperties because they set throttles on pollers registered there.
            MoisturePollThrottle = 1000;
            LevelReadingPollThrotle = 100;

            // The calibrator is created before the handler registrations below, because the
            // calibration reply handler is given this instance.
            WeightCalibrator = new AnalogWeightCalibrator(analogCommandExecutor, logger);

            // Register Command Reply Handlers
            CommandExecutor.RegisterReplyHandler(
                Commands.AnalogCommandIds.Calibrate,
                new AnalogCalibrationCommandHandler(WeightCalibrator));
            CommandExecutor.RegisterReplyHandler(
                Commands.AnalogCommandIds.GetMoistureData,
                new MoistureDataCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(
                Commands.AnalogCommandIds.GetWeightData,
                new WeightDataCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(
                Commands.AnalogCommandIds.RetrieveSettings,
                new AnalogRetrieveSettingsHandler(this));
            CommandExecutor.RegisterReplyHandler(
                Commands.AnalogCommandIds.StoreSettings,
                new AnalogStoreSettingsHandler(this));
            CommandExecutor.RegisterReplyHandler(
                Commands.AnalogCommandIds.StoreMoistureCurve,
                new StoreMoistureCurveCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(
                Commands.AnalogCommandIds.RestoreDefaults,
                new AnalogResetCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(
                Commands.AnalogCommandIds.PerformTare,
                new AnalogTareCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(
                Commands.AnalogCommandIds.RetrieveMoistureCurve,
                new RetrieveMoistureCurveCommandHandler(this));
            CommandExecutor.RegisterReplyHandler(
                Commands.AnalogCommandIds.GetAnalogReading,
                new AnalogReadingsCommandHandler(this));
            // Replies 125 and 124 share the same handler type and differ only in the value passed
            // to it.
            CommandExecutor.RegisterReplyHandler(
                        Commands.AnalogCommandIds.GetLevelReadings,
                        new LevelReadingsCommandHandler(
                            this,
                            (int)AnalogCommandKey.RetrieveLevelReadings));
            CommandExecutor.RegisterReplyHandler(
                        Commands.AnalogCommandIds.SetLevelThreshold,
                        new LevelReadingsCommandHandler(
                            this,
                            (int)AnalogCommandKey.SetLevelDetectThreshold));

          
        }
        #endregion Constructors

        #region Public Events

        /// <summary>
        /// Occurs when [clear delay triggered].
        /// </summary>
        public event EventHandler ClearDelayTriggered;

        /// <summary>
        /// Occurs when [level detect tripped].
        /// </summary>
        public event EventHandler<LevelDetectEventArgs> LevelDetectTripped;

        /// <summary>
        /// Occurs when [tare warning].
        /// </summary>
        public event EventHandler<TareWarningEventArgs> TareWarning;

        /// <summary>
        /// Occurs when a moisture curve is about to be overwritten by a different curve with the same name.
        /// </summary>
        public event EventHandler<OverwriteMoistureCurveEventArgs> OverwriteMoistureCurve;

        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// Gets the property name for <see cref="WeightTareCheck"/> property.
        /// </summary>
        public string WeightTareCheckPropertyName
        {
            get { return ComponentContainer.GetPropertyName(() => WeightTareCheck); }
        }

        /// <summary>
        /// Gets the property name for the MoistureTareCheck.
        /// </summary>
        public string MoistureTareCheckPropertyName
        {
            get { return ComponentContainer.GetPropertyName(() => MoistureTareCheck); }
        }

        /// <summary>
        /// Gets the Weigh Systems module name.
        /// </summary>
        /// <value>The name of the module.</value>
        public override string ModuleName
        {
            get
            {
                // Falls back to the resource name when the executor has none.
                return CommandExecutor.ModuleName ?? Resource.Analog;
            }
        }
        
        /// <summary>
        /// Gets the absolute moisture voltage.
        /// </summary>
        public double AbsoluteMoistureVoltage
        {
            get { return GetPropertyValue<double>(AbsoluteMoistureVoltagePropertyName); }
            internal set { TrySetPropertyValue(AbsoluteMoistureVoltagePropertyName, value); }
        }

        /// <summary>
        /// Gets the accelerometer eop.
        /// </summary>
        public int AccelerometerEop
        {
            get { return GetPropertyValue<int>(AccelerometerEopPropertyName); }
            internal set { TrySetPropertyValue(AccelerometerEopPropertyName, value); }
        }

        /// <summary>
        /// Gets the external calibration weight in grams.
        /// </summary>
        public double CalibrationWeight
        {
            get { return GetPropertyValue<double>(CalibrationWeightPropertyName); }
            set { SetPropertyValue(CalibrationWeightPropertyName, value); }
        }

        /// <summary>
        /// Gets the Analog Command Executor.
        /// </summary>
        public AnalogCommandExecutor CommandExecutor
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the compensated test weight EOP.
        /// </summary>
        public int CompensatedTestWeightEop
        {
            get { return GetPropertyValue<int>(CompensatedTestWeightEopPropertyName); }
            internal set { SetPropertyValue(CompensatedTestWeightEopPropertyName, value); }
        }

        /// <summary>
        /// Gets the compensated weight EOP.
        /// </summary>
        public int CompensatedWeightEop
        {
            get { return GetPropertyValue<int>(CompensatedWeightEopPropertyName); }
            internal set { TrySetPropertyValue(CompensatedWeightEopPropertyName, value); }
        }

        /// <summary>
        /// Gets the em circuit frequency.
        /// </summary>
        public double EMFrequency
        {
            get { return GetPropertyValue<double>(EMFrequencyPropertyName); }
            internal set { TrySetPropertyValue(EMFrequencyPropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the em tare frequency.
        /// </summary>
        public double EMTareFrequency
        {
            get { return GetPropertyValue<double>(EMTareFrequencyPropertyName); }
            set { SetPropertyValue(EMTareFrequencyPropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the em tare voltage.
        /// </summary>
        public double EMTareVoltage
        {
            get { return GetPropertyValue<double>(EMTareVoltagePropertyName); }
            set { SetPropertyValue(EMTareVoltagePropertyName, value); }
        }

        /// <summary>
        /// Gets the em test weight.
        /// </summary>
        public double EMTestWeight
        {
            get { return GetPropertyValue<double>(EMTestWeightPropertyName); }
            internal set { TrySetPropertyValue(EMTestWeightPropertyName, value); }
        }

        /// <summary>
        /// Gets the em voltage.
        /// </summary>
        public double EMVoltage
        {
            get { return GetPropertyValue<double>(EMVoltagePropertyName); }
            internal set { TrySetPropertyValue(EMVoltagePropertyName, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [fail tare command on warning].
        /// </summary>
        /// <value><c>true</c> if [fail tare command on warning]; otherwise, <c>false</c>.</value>
        public bool FailTareCommandOnWarning { get; set; }

        /// <summary>
        /// Gets the normalized test weight in grams.
        /// </summary>
        public double GHMTestWeight
        {
            get { return GetPropertyValue<double>(GHMTestWeightPropertyName); }
            internal set { TrySetPropertyValue(GHMTestWeightPropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the type of the grain gage system.
        /// </summary>
        /// <value>
        /// The type of the grain gage system.
        /// </value>
        public GrainGageSystem GrainGageSystem { get; set; }

        /// <summary>
        /// Gets or sets the hopper delay in milliseconds.
        /// </summary>
        public int HopperDelay
        {
            get { return GetPropertyValue<int>(HopperDelayPropertyName); }
            set { SetPropertyValue(HopperDelayPropertyName, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is clear delay enabled.
        /// </summary>
        public bool IsClearDelayEnabled { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is level trigger enabled.
        /// </summary>
        public bool IsLevelTriggerEnabled { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [is right level detect missing].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is right level detect missing]; otherwise, <c>false</c>.
        /// </value>
        public bool IsRightLevelDetectMissing
        {
            get
            {
                // Only treat the value as missing if the connection is available.
                if (!ConnectionAvailable)
                {
                    return false;
                }

                return IsLevelDetectMissing(RightLevelReading);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [is left level detect missing].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is left level detect missing]; otherwise, <c>false</c>.
        /// </value>
        public bool IsLeftLevelDetectMissing
        {
            get
            {
                // Only treat the value as missing if the connection is available.
                if (!ConnectionAvailable)
                {
                    return false;
                }

                return IsLevelDetectMissing(LeftLevelReading);
            }
        }

        /// <summary>
        /// Gets the left level reading.
        /// </summary>
        /// <value>The left level reading.</value>
        public int LeftLevelReading
        {
            get { return GetPropertyValue<int>(LeftLevelReadingPropertyName); }
            internal set { TrySetPropertyValue(LeftLevelReadingPropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the left level tare in millivolts.
        /// </summary>
        /// <value>The left level tare in millivolts.</value>
        public int LeftLevelTare
        {
            get { return GetPropertyValue<int>(LeftLevelTarePropertyName); }
            set { SetPropertyValue(LeftLevelTarePropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the left level threshold in milliseconds.
        /// </summary>
        /// <value>The left level threshold in milliseconds.</value>
        public int LeftLevelThreshold
        {
            get { return GetPropertyValue<int>(LeftLevelThresholdPropertyName); }
            set { SetPropertyValue(LeftLevelThresholdPropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the level clear delay in milliseconds.
        /// </summary>
        public int LevelClearDelay
        {
            get { return GetPropertyValue<int>(LevelClearDelayPropertyName); }
            set { SetPropertyValue(LevelClearDelayPropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the level close threshold in milliseconds.
        /// </summary>
        public int LevelCloseThreshold
        {
            get { return GetPropertyValue<int>(LevelCloseThresholdPropertyName); }
            set { SetPropertyValue(LevelCloseThresholdPropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the level detect poll interval in milliseconds.
        /// </summary>
        /// <value>The level reading poll interval.</value>
        public int LevelReadingPollThrotle
        {
            get { return GetDiagnosticPollingThrottle(LeftLevelReadingPropertyName); }
            set { SetLevelReadingPollThrottle(value); }
        }

        /// <summary>
        /// Gets or sets the level trip Source.
        /// </summary>
        public TripTrigger LevelTripTrigger
        {
            get { return GetPropertyValue<TripTrigger>(LevelTripSourcePropertyName); }
            set { SetPropertyValue(LevelTripSourcePropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the load cell coefficient 1.
        /// </summary>
        public double LoadCell1Coefficient
        {
            get { return GetPropertyValue<double>(LoadCell1CoefficientPropertyName); }
            set { SetPropertyValue(LoadCell1CoefficientPropertyName, value); }
        }

        /// <summary>
        /// Gets the load cell 1 voltage measurement.
        /// </summary>
        public int LoadCell1Voltage
        {
            get { return GetPropertyValue<int>(LoadCell1VoltagePropertyName); }
            internal set { TrySetPropertyValue(LoadCell1VoltagePropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the load cell coefficient 2.
        /// </summary>
        public double LoadCell2Coefficient
        {
            get { return GetPropertyValue<double>(LoadCell2CoefficientPropertyName); }
            set { SetPropertyValue(LoadCell2CoefficientPropertyName, value); }
        }

        /// <summary>
        /// Gets the load cell 2 voltage measurement.
        /// </summary>
        public int LoadCell2Voltage
        {
            get { return GetPropertyValue<int>(LoadCell2VoltagePropertyName); }
            internal set { TrySetPropertyValue(LoadCell2VoltagePropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the load cell coefficient 3.
        /// </summary>
        public double LoadCell3Coefficient
        {
            get { return GetPropertyValue<double>(LoadCell3CoefficientPropertyName); }
            set { SetPropertyValue(LoadCell3CoefficientPropertyName, value); }
        }

        /// <summary>
        /// Gets the load cell 3 voltage measurement.
        /// </summary>
        public int LoadCell3Voltage
        {
            get { return GetPropertyValue<int>(LoadCell3VoltagePropertyName); }
            internal set { TrySetPropertyValue(LoadCell3VoltagePropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the the count of load eells attached.
        /// </summary>
        public int LoadCellCount
        {
            get { return GetPropertyValue<int>(LoadCellCountPropertyName); }
            set { SetPropertyValue(LoadCellCountPropertyName, value); }
        }

        /// <summary>
        /// Gets the moisture level in percentage.
        /// </summary>
        public double Moisture
        {
            get { return GetPropertyValue<double>(MoisturePropertyName); }
            internal set { TrySetPropertyValue(MoisturePropertyName, value); }
        }

        /// <summary>
        /// Gets the MoistureTareCheck.
        /// </summary>
        public double MoistureTareCheck {
            get { return GetPropertyValue<double>(() => MoistureTareCheck); }
            internal set { SetPropertyValue(() => MoistureTareCheck, value); }
        }

        /// <summary>
        /// Gets the moisture curve to use for moisture calculations.
        /// </summary>
        public MoistureCurve MoistureCurve
        {
            get { return _moistureCurve; }

            internal set
            {
                // The overwrite check runs only when both curves are non-null, share a name and
                // differ in content. Handlers of OverwriteMoistureCurve can set PreventOverwrite
                // to keep the current curve. Replacing a curve with one of a different name, or
                // with null, is never checked.
                if (_moistureCurve != null && value != null && _moistureCurve.Name == value.Name
                    && !MoistureCurve.AreSame(_moistureCurve, value))
                {
                    var overwriteEvent = new OverwriteMoistureCurveEventArgs(_moistureCurve, value);
                    RaiseOverwriteMoistureCurve(overwriteEvent);

                    // On a veto, neither the stored curve nor the name property changes.
                    if (overwriteEvent.PreventOverwrite)
                    {
                        Logger.InfoFormatted("Preventing overwrite of Moisture Curve {0}", _moistureCurve.Name);
                        return;
                    }

                    Logger.InfoFormatted(
                        "Moisture curve {0} is being updated with a curve matching the same name but with different data",
                        _moistureCurve.Name);
                }

                _moistureCurve = value;

                // The displayed curve name becomes an empty string when the curve is cleared to
                // null.
                SetPropertyValue(
                    MoistureCurveNamePropertyName,
                    _moistureCurve != null ? _moistureCurve.Name : string.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the moisture error status.
        /// </summary>
        public MoistureErrorStatus MoistureErrorStatus
        {
            get { return GetPropertyValue<MoistureErrorStatus>(MoistureErrorStatusPropertyName); }
            internal set { TrySetPropertyValue(MoistureErrorStatusPropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the moisture poll interval in milliseconds.
        /// </summary>
        public int MoisturePollThrottle
        {
            get { return GetDiagnosticPollingThrottle(MoisturePropertyName); }
            set { SetMoisturePollThrottle(value); }
        }

        /// <summary>
        /// Gets or sets the moisture tare voltage.
        /// </summary>
        public double MoistureTareVoltage
        {
            get { return GetPropertyValue<double>(MoistureTareVoltagePropertyName); }
            set { SetPropertyValue(MoistureTareVoltagePropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the moisture tare warning threshold as a percentage.
        /// </summary>
        public double MoistureTareWarning
        {
            get
            {
                return GetPropertyValue<double>(MoistureTareWarningPropertyName);
            }

            set
            {
                SetPropertyValue(MoistureTareWarningPropertyName, value);
            }
        }

        /// <summary>
        /// Gets the moisture voltage.
        /// </summary>
        public double MoistureVoltage
        {
            get { return GetPropertyValue<double>(MoistureVoltagePropertyName); }
            internal set { TrySetPropertyValue(MoistureVoltagePropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the optimization property name.
        /// </summary>
        public AnalogOptimization Optimization
        {
            get { return GetPropertyValue<AnalogOptimization>(OptimizationPropertyName); }
            set { SetPropertyValue(OptimizationPropertyName, value); }
        }

        /// <summary>
        /// Gets the probe temperature in kelvins.
        /// </summary>
        public double ProbeTemperature
        {
            get { return GetPropertyValue<double>(ProbeTemperaturePropertyName); }
            internal set { TrySetPropertyValue(ProbeTemperaturePropertyName, value); }
        }

        /// <summary>
        /// Gets the unadjusted Q property value.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704:IdentifiersShouldBeSpelledCorrectly", MessageId = "Q")]
        public double Q
        {
            get { return GetPropertyValue<double>(QPropertyName); }
            internal set { TrySetPropertyValue(QPropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the unadjusted Q tare property value.
        /// </summary>
        public double QTare
        {
            get { return GetPropertyValue<double>(QTarePropertyName); }
            set { SetPropertyValue(QTarePropertyName, value); }
        }

        /// <summary>
        /// Gets the right level reading.
        /// </summary>
        /// <value>The right level reading.</value>
        public int RightLevelReading
        {
            get { return GetPropertyValue<int>(RightLevelReadingPropertyName); }
            internal set { TrySetPropertyValue(RightLevelReadingPropertyName, value); }
        }

        /// <summary>
        /// Gets the right 2 level reading for old brownboxes- 301 104 only
        /// </summary>
        public int Right2LevelReading
        {
            get
            {
                // The Right 2 properties exist only after RegisterRight2LevelProperties has run.
                // Until then the getters return 0 and the setters only log.
                if (HasProperty(Right2LevelReadingPropertyName))
                {
                    return GetPropertyValue<int>(Right2LevelReadingPropertyName);
                }

                return 0;
            }
            internal set
            {
                if (HasProperty(Right2LevelReadingPropertyName))
                {
                    TrySetPropertyValue(Right2LevelReadingPropertyName, value);
                }
                else
                {
                    Logger.DebugFormatted("Right 2 Level Readings not registered so {0} was not set", value);
                }
            } 
        }

        /// <summary>
        /// Gets or sets the right level tare in millivolts.
        /// </summary>
        /// <value>The right level tare in millivolts.</value>
        public int RightLevelTare
        {
            get { return GetPropertyValue<int>(RightLevelTarePropertyName); }
            set { SetPropertyValue(RightLevelTarePropertyName, value); }
        }

        /// <summary>
        /// Gets the right 2 level tare for old brownboxes- 301 104 only
        /// </summary>
        public int Right2LevelTare
        {
            get {
                if (HasProperty(Right2LevelTarePropertyName))
                {
                    return GetPropertyValue<int>(Right2LevelTarePropertyName);
                }

                return 0; }
            set {
                if (HasProperty(Right2LevelTarePropertyName))
                {
                    SetPropertyValue(Right2LevelTarePropertyName, value);
                }
                else
                {
                    Logger.DebugFormatted("Right 2 Level Tare not registered so {0} was not set", value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the right level threshold in milliseconds.
        /// </summary>
        /// <value>The right level threshold in milliseconds.</value>
        public int RightLevelThreshold
        {
            get { return GetPropertyValue<int>(RightLevelThresholdPropertyName); }
            set { SetPropertyValue(RightLevelThresholdPropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the one g slope and motion voltage.
        /// </summary>
        public double SlopeAndMotion1GVoltage
        {
            get { return GetPropertyValue<double>(SlopeAndMotion1GVoltagePropertyName); }
            set { SetPropertyValue(SlopeAndMotion1GVoltagePropertyName, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether slope and motion is enabled.
        /// </summary>
        public bool SlopeAndMotionCompensationEnabled
        {
            get { return GetPropertyValue<bool>(SlopeAndMotionCompensationEnabledPropertyName); }
            set { SetPropertyValue(SlopeAndMotionCompensationEnabledPropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the slope and motion zero g offset.
        /// </summary>
        public int SlopeAndMotionOffset
        {
            get { return GetPropertyValue<int>(SlopeAndMotionOffsetPropertyName); }
            set { SetPropertyValue(SlopeAndMotionOffsetPropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the WeighSystem slope and motion voltage.
        /// </summary>
        public double SlopeAndMotionVoltage
        {
            get { return GetPropertyValue<double>(SlopeAndMotionVoltagePropertyName); }
            set { SetPropertyValue(SlopeAndMotionVoltagePropertyName, value); }
        }

        /// <summary>
        /// Gets the supply voltage.
        /// </summary>
        public double SupplyVoltage
        {
            get { return GetPropertyValue<double>(SupplyVoltagePropertyName); }
            internal set { TrySetPropertyValue(SupplyVoltagePropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the test weight volume in milliliters.
        /// </summary>
        public double TestWeightVolume
        {
            get { return GetPropertyValue<double>(TestWeightVolumePropertyName); }
            set { SetPropertyValue(TestWeightVolumePropertyName, value); }
        }

        /// <summary>
        /// Gets the uncompensated test weight EOP.
        /// </summary>
        public int UncompensatedTestWeightEop
        {
            get { return GetPropertyValue<int>(UncompensatedTestWeightEopPropertyName); }
            internal set { TrySetPropertyValue(UncompensatedTestWeightEopPropertyName, value); }
        }

        /// <summary>
        /// Gets the Weight.
        /// </summary>
        public double UncompensatedWeight
        {
            get 
            {
                return GetPropertyValue<double>(UncompensatedWeightPropertyName); 
            }

            internal set { TrySetPropertyValue(UncompensatedWeightPropertyName, value); }
        }

        /// <summary>
        /// Gets the uncompensated weight EOP.
        /// </summary>
        public int UncompensatedWeightEop
        {
            get { return GetPropertyValue<int>(UncompensatedWeightEopPropertyName); }
            internal set { TrySetPropertyValue(UncompensatedWeightEopPropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the weigh time in milliseconds.
        /// </summary>
        public int WeighTime
        {
            get { return GetPropertyValue<int>(WeighTimePropertyName); }
            set { SetPropertyValue(WeighTimePropertyName, value); }
        }

        /// <summary>
        /// Gets the Weight.
        /// </summary>
        public double Weight
        {
            get { return GetPropertyValue<double>(WeightPropertyName); }
            internal set { TrySetPropertyValue(WeightPropertyName, value); }
        }

        /// <summary>
        /// Gets the WeightTareCheck.
        /// </summary>
        public double WeightTareCheck {
            get { return GetPropertyValue<double>(() => WeightTareCheck); }
            internal set { SetPropertyValue(() => WeightTareCheck, value); }
        }

        /// <summary>
        /// Gets the weight calibrator.
        /// </summary>
        public AnalogWeightCalibrator WeightCalibrator{ get; private set;}

        /// <summary>
        /// Gets or sets the analog weight error status.
        /// </summary>
        public WeightErrorStatus WeightErrorStatus
        {
            get { return GetPropertyValue<WeightErrorStatus>(WeightErrorStatusPropertyName); }
            internal set { TrySetPropertyValue(WeightErrorStatusPropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the weight hold off time in milliseconds.
        /// </summary>
        /// <value>The weight hold off time in milliseconds.</value>
        public int WeightHoldOffTime
        {
            get { return GetPropertyValue<int>(WeightHoldOffTimePropertyName); }
            set { SetPropertyValue(WeightHoldOffTimePropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the weight poll interval in milliseconds.
        /// </summary>
        /// <value>The weight poll interval in milliseconds.</value>
        /// <exception cref="InvalidOperationException">
        /// The weight poller was not registered during object construction. Do not attempt to set the throttle count
        /// for unregistered polling properties.
        /// </exception>
        public int WeightPollThrottle
        {
            get { return GetDiagnosticPollingThrottle(WeightPropertyName); }
            set { SetWeightPollThrottle(value); }
        }

        /// <summary>
        /// Gets or sets the weight tare in grams.
        /// </summary>
        public double WeightTare
        {
            get { return GetPropertyValue<double>(WeightTarePropertyName); }
            set { SetPropertyValue(WeightTarePropertyName, value); }
        }

        /// <summary>
        /// Gets or sets the weight tare warning threshold in grams.
        /// </summary>
        public double WeightTareWarningThreshold
        {
            get
            {
                return GetPropertyValue<double>(WeightTareWarningPropertyName);
            }

            set
            {
                SetPropertyValue(WeightTareWarningPropertyName, value);
            }
        }
       #endregion

        #region Internal Properties

        /// <summary>
        /// Gets the weight poller.
        /// </summary>
        /// <remarks>
        /// The only reason this is internal is because we need an instance of the analog module to be able to 
        /// create a poller, which happens in the constructor.
        /// </remarks>
        protected internal AnalogWeightPoller WeightPoller { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Retrieves the configuration settings for the analog module.
        /// </summary>
        /// <param name="callback">
        /// A delegate to an instance method which can be passed to the target of the
        /// instance and will be called when the command completes.
        /// </param>
        /// <returns>
        /// An <see cref="IDeviceCommandResult" /> representing the result of the command.
        /// </returns>
        public virtual IDeviceCommandResult RetrieveSettings(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.RetrieveSettings(callback);
        }

        /// <summary>
        /// Checks the moisture tare.
        /// </summary>
        /// <param name="callback">The callback to invoke when the operation completes.</param>
        /// <returns>An <see cref="IDeviceCommandResult"/> for the check moisture tare command.</returns>
        public IDeviceCommandResult CheckMoistureTare(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.CheckMoistureTare(callback);
        }

        /// <summary>
        /// Checks the weight tare.
        /// </summary>
        /// <param name="callback">The callback to invoke when the operation completes.</param>
        /// <returns>An <see cref="IDeviceCommandResult"/> for the check weight tare command.</returns>
        public IDeviceCommandResult CheckWeightTare(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.CheckWeightTare(WeighTime, callback);
        }

        /// <summary>
        /// Disables the level trigger.
        /// </summary>
        /// <returns>Returns true if the command succeeds, otherwise returns false.</returns>
        public bool DisableLevelTrigger()
        {
            var result = CommandProcessor.Execute(() => { return CommandExecutor.CancelLevelDetect(); });

            lock (_levelDetectGate)
            {
                // A failed cancel, where the result is non-null, keeps the current state. A
                // successful cancel clears it. The clear delay is dropped whenever no trigger
                // remains enabled, because it is only used together with one.
                IsLevelTriggerEnabled = result != null && IsLevelTriggerEnabled;

                if (!IsLevelTriggerEnabled && IsClearDelayEnabled)
                {
                    DisableClearDelay();
                }
            }

            // Returns true only when the cancel command succeeded.
            return result == null;
        }

        /// <summary>
        /// Validates level detect.
        /// </summary>
        public void ValidateLevelDetectsForStrip()
        {
            if (LevelTripTrigger == TripTrigger.None)
            {
                throw new InvalidOperationException(Resource.StripModeLevelTriggerDisabledErrorMessage);
            }

            // Fresh level readings are fetched first, waiting up to 5000 ms. A failure or timeout
            // throws instead of validating against stale values.
            if (CommandHandler.WaitOnResult(RetrieveLevelReadings(null), false, 5000)
                != CommandHandlerWaitResult.Success)
            {
                throw new DeviceCommandException(Resource.LevelDetectValidationErrorMessage);
            }

            if (LevelTripTrigger == TripTrigger.Left)
            {
                if (IsLevelDetectMissing(LeftLevelReading))
                {
                    throw new InvalidOperationException(Resource.LeftLevelDisconnectedErrorMessage);
                }

                // A reading above its tare only raises TareWarning; it does not stop validation.
                // Missing sensors throw InvalidOperationException.
                if (LeftLevelReading > LeftLevelTare)
                {
                    RaiseTareWarning(new TareWarningEventArgs(
                        LeftLevelReading,
                        GetProperty(LeftLevelReadingPropertyName),
                        ModuleName));
                }
            }
            else if (LevelTripTrigger == TripTrigger.Right)
            {
                if (IsLevelDetectMissing(RightLevelReading))
                {
                    throw new InvalidOperationException(Resource.RightLevelDetectDisconnectedErrorMessage);
                }

                if (RightLevelReading > RightLevelTare)
                {
                    RaiseTareWarning(new TareWarningEventArgs(
                        RightLevelReading,
                        GetProperty(RightLevelReadingPropertyName),
                        ModuleName));
                }
            }
            else if (LevelTripTrigger == TripTrigger.Right2)
            {
                if (IsLevelDetectMissing(Right2LevelReading))
                {
                    throw new InvalidOperationException(Resource.RightLevelDetectDisconnectedErrorMessage);
                }

                if (Right2LevelReading > Right2LevelTare)
                {
                    RaiseTareWarning(new TareWarningEventArgs(
                        Right2LevelReading,
                        GetProperty(Right2LevelReadingPropertyName),
                        ModuleName));
                }
            }
            else
            {
                // For any other trigger, which is every value except None, Left, Right and Right2,
                // the left sensor is required. The right side passes if either the Right or the
                // Right 2 sensor is present. The check for all three missing comes first so that
                // it reports the combined message.
                if (IsLevelDetectMissing(LeftLevelReading) && IsLevelDetectMissing(RightLevelReading) && IsLevelDetectMissing(Right2LevelReading))
                {
                    throw new InvalidOperationException(Resource.LeftAndRightLevelDetectDisconnectedErrorMessage);
                }

                if (IsLevelDetectMissing(LeftLevelReading))
                {
                    throw new InvalidOperationException(Resource.LeftLevelDisconnectedErrorMessage);
                }

                if (IsLevelDetectMissing(RightLevelReading) && IsLevelDetectMissing(Right2LevelReading))
                {
                    throw new InvalidOperationException(Resource.RightLevelDetectDisconnectedErrorMessage);
                }

                if (LeftLevelReading > LeftLevelTare)
                {
                    RaiseTareWarning(new TareWarningEventArgs(
                        LeftLevelReading,
                        GetProperty(LeftLevelReadingPropertyName),
                        ModuleName));
                }

                // Right 2 is tare-checked only when the Right sensor is missing. When both are
                // present, only Right is compared with its tare.
                if (IsLevelDetectMissing(RightLevelReading))
                {
                    if (Right2LevelReading > Right2LevelTare)
                    {
                        RaiseTareWarning(new TareWarningEventArgs(
                            Right2LevelReading,
                            GetProperty(Right2LevelReadingPropertyName),
                            ModuleName));
                    }
                }
                else if (RightLevelReading > RightLevelTare)
                {
                    RaiseTareWarning(new TareWarningEventArgs(
                        RightLevelReading,
                        GetProperty(RightLevelReadingPropertyName),
                        ModuleName));
                }
            }
        }

        /// <summary>
        /// A reading equal to LevelDetectThresholdTime (2000) or equal to 0 means the sensor is
        /// treated as missing. Right2LevelReading reports 0 when its properties are not registered,
        /// so an unregistered Right 2 sensor always counts as missing.
        /// </summary>
        private bool IsLevelDetectMissing(int levelReading)
        {
            //levelReading == 2000 for old, levelReading == 0 for MY2013, - maybe never seen on MY2013
            return levelReading == LevelDetectThresholdTime || levelReading == 0;
        }

        /// <summary>
        /// Enables the clear delay.
        /// </summary>
        /// <param name="syncWithLevelDetect">
        /// A value indicating whether the clear delay timer shouldn't start until level detect is enabled.
        /// </param>
        public void EnableClearDelay(bool syncWithLevelDetect)
        {
            lock (_levelDetectGate)
            {
                // Any pending timer is disposed first, so calling this again restarts the
                // countdown and never leaves two timers running.
                if (_clearDelayTimer != null)
                {
                    _clearDelayTimer.Dispose();
                    _clearDelayTimer = null;
                }

                IsClearDelayEnabled = true;

                // With syncWithLevelDetect set and no trigger enabled, only the flag is recorded.
                // EnableLevelTrigger later sees IsClearDelayEnabled and starts the timer. The
                // non-short-circuit & evaluates both operands but gives the same result as &&.
                if (!IsLevelTriggerEnabled & syncWithLevelDetect)
                {
                    Logger.Info("Configuring clear delay to enable on next level detect enable.");
                    return;
                }

                Logger.Info("Enabling clear delay timer.");

                // This is a one-shot timer: the period is Timeout.Infinite, so it fires once. It
                // is due 400 ms after LevelClearDelay. For example, a LevelClearDelay of 3000
                // fires at 3400 ms. LevelClearDelay is validated to 0..9000, so the due time is
                // 400..9400 ms.
                _clearDelayTimer = new Timer(
                    OnClearDelayTimerTick,
                    null,
                    LevelClearDelay + 400,
                    Timeout.Infinite);
            }
        }

        /// <summary>
        /// Enables the level trigger.
        /// </summary>
        /// <returns>Returns true if the command succeeds, otherwise returns false.</returns>
        public bool EnableLevelTrigger()
        {
            return EnableLevelTrigger(LeftLevelThreshold, RightLevelThreshold, LevelTripTrigger);
        }

        /// <summary>
        /// Enables the level trigger.
        /// </summary>
        /// <param name="leftLevelThreshold">The left level threshold in milliseconds.</param>
        /// <param name="rightLevelThreshold">The right level threshold in milliseconds.</param>
        /// <param name="tripTrigger">The level trip enumeration.</param>
        /// <returns>Returns true if the command succeeds, otherwise returns false.</returns>
        public bool EnableLevelTrigger(
            int leftLevelThreshold,
            int rightLevelThreshold,
            TripTrigger tripTrigger)
        {
            Logger.InfoFormatted("Enabling level trigger. L: {0} + {3} R: {1} + {4} R2: {5} Trigger: {2}", 
                leftLevelThreshold, rightLevelThreshold, tripTrigger, LeftLevelTare, RightLevelTare, Right2LevelTare);
            Exception result;

            // A null BuildVersion counts as current firmware. Firmware 4.79 or later, or any major
            // version above 4, gets the command that also carries a Right 2 threshold. Older
            // firmware gets the two-threshold form and never receives a Right 2 value.
            if (BuildVersion == null || BuildVersion.Major > 4 || (BuildVersion.Major == 4 && BuildVersion.Minor >= 79))
            {
                result =
                CommandProcessor.Execute(
                    () =>
                    {
                        // Thresholds are sent as offsets above each sensor's tare. For example, a
                        // left threshold of 500 with a LeftLevelTare of 120 sends 620. Right 2
                        // reuses the right threshold and adds its own tare, Right2LevelTare.
                        return CommandExecutor.SetLevelDetectThreshold(
                            leftLevelThreshold + LeftLevelTare,
                            rightLevelThreshold + RightLevelTare,
                            rightLevelThreshold + Right2LevelTare,
                            tripTrigger);
                    });
            }
            else
            {
                Logger.InfoFormatted("Reverting to old level trigger command because firmware is version {0}", BuildVersion);
                result =
                    CommandProcessor.Execute(
                        () =>
                        {
                            return CommandExecutor.SetLevelDetectThreshold(
                                leftLevelThreshold + LeftLevelTare,
                                rightLevelThreshold + RightLevelTare,
                                tripTrigger);
                        });
            }

            lock (_levelDetectGate)
            {
                // A null result from CommandProcessor.Execute means success. The trigger counts as
                // enabled only when the device accepted the command. A failure leaves it disabled,
                // even if it was enabled before.
                IsLevelTriggerEnabled = result == null;

                // If the clear delay command is enabled, there should always be one
                // level trigger enabled at all time (otherwise if weight clear delay is started,
                // it will throw an exception if level detect is not enabled).
                // If we are enabling the level trigger, we need to also enable the clear delay.
                // In the Neutron when the level is detected, the level detect will be disabled.
                // At this point, the application will be sent a command to unload the bin, start the weigh cycle, and reset the slide gate.
                // Only after the slide gate is opened will the clear delay be enabled by the application.
                if (IsLevelTriggerEnabled && IsClearDelayEnabled)
                {
                    EnableClearDelay(true);
                }
            }

            return result == null;
        }

        /// <summary>
        /// Loads a moisture curve to the module.
        /// </summary>
        /// <param name="moistureCurve">The moisture curve to load.</param>
        /// <param name="callback">The device command callback.</param>
        /// <returns>An <see cref="IDeviceCommandResult"/> for the load moisture curve command.</returns>
        /// <exception cref="ArgumentNullException">The <c>moistureCurve</c> parameter is <c>null</c>.</exception>
        public IDeviceCommandResult LoadMoistureCurve(MoistureCurve moistureCurve, DeviceCommandCallback callback = null)
        {
            if (moistureCurve == null)
            {
                throw new ArgumentNullException("moistureCurve");
            }

            // The curve is sent together with the current EM and moisture tare values.
            return CommandExecutor.LoadMoistureCurve(moistureCurve, EMTareFrequency, EMTareVoltage, MoistureTareVoltage, callback);
        }

        /// <summary>
        /// Resets the moisture curve.
        /// </summary>
        /// <param name="callback">The device command callback.</param>
        /// <returns>An <see cref="IDeviceCommandResult"/> for the reset moisture curve command.</returns>
        public IDeviceCommandResult ResetMoistureCurve(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.ResetMoistureCurve(GrainGageSystem, callback);
        }

        /// <summary>
        /// Resets the analog module settings.
        /// </summary>
        /// <param name="callback">The device command callback.</param>
        /// <returns>An <see cref="IDeviceCommandResult"/> for the reset settings command.</returns>
        public IDeviceCommandResult ResetSettings(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.ResetSettings(GrainGageSystem, callback);
        }

        /// <summary>
        /// Retrieves the level readings from the module.
        /// </summary>
        /// <param name="callback">The device command callback.</param>
        /// <returns>An <see cref="IDeviceCommandResult"/> for the retrieve level readings command.</returns>
        public IDeviceCommandResult RetrieveLevelReadings(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.RetrieveLevelReadings(callback);
        }

        /// <summary>
        /// Retrieves the moisture curve from the module.
        /// </summary>
        /// <param name="callback">The device command callback.</param>
        /// <returns>An <see cref="IDeviceCommandResult"/> for the retrieve moisture curve command.</returns>
        public IDeviceCommandResult RetrieveMoistureCurve(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.RetrieveMoistureCurve(callback);
        }

        /// <summary>
        /// Retrieves the moisture data from the module.
        /// </summary>
        /// <param name="callback">The device command callback.</param>
        /// <returns>An <see cref="IDeviceCommandResult"/> for the retrieve moisture data command.</returns>
        public IDeviceCommandResult RetrieveMoistureData(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.RetrieveMoistureData(callback);
        }

        /// <summary>
        /// Retrieves the weight data from the module.
        /// </summary>
        /// <param name="callback">The device command callback.</param>
        /// <returns>An <see cref="IDeviceCommandResult"/> for the retrieve weight data command.</returns>
        public IDeviceCommandResult RetrieveWeightData(DeviceCommandCallback callback = null)
        {
            return CommandExecutor.RetrieveWeightData(WeighTime, callback);
        }

        /// <summary>
        /// Stores the settings in the module.
        /// </summary>
        /// <param name="callback">The device command callback.</param>
        /// <returns>An <see cref="IDeviceCommandResult"/> for the store settings command.</returns>
        public IDeviceCommandResult StoreSettings(DeviceCommandCallback callback = null)
        {
            // The settings are built from this module's current property values at the moment of
            // the call.
            AnalogSettings settings = AnalogSettings.GetSettingsFromModule(this);
            return CommandExecutor.StoreSettings(settings, callback);
        }

        /// <summary>
        /// Tares the weight and moisture.
        /// </summary>
        /// <param name="tareOption">Indicates which tares to perform.</param>
        /// <param name="callback">The device command callback.</param>
        /// <returns>An <see cref="IDeviceCommandResult"/> for the tare command.</returns>
        public IDeviceCommandResult Tare(TareOption tareOption, DeviceCommandCallback callback = null)
        {
            return CommandExecutor.Tare(WeighTime, tareOption, callback);
        }

        /// <summary>
        /// Tares the weight and moisture.
        /// </summary>
        /// <param name="deviceCommandCallback">The device command callback.</param>
        /// <returns>An <see cref="IDeviceCommandResult"/> for the tare command.</returns>
        public IDeviceCommandResult Tare(DeviceCommandCallback deviceCommandCallback)
        {
            // Without an option, all tares are performed.
            return Tare(TareOption.All, deviceCommandCallback);
        }        

        #endregion Public Methods

        /// <summary>
        /// Called when a level-detect trip is reported. A trip that arrives while the trigger is
        /// not enabled is ignored; a warning is logged unless the system is Classic.
        /// </summary>
        internal virtual void RaiseLevelDetectTripped(LevelDetectEventArgs args)
        {
            bool clearDelayEnabled;
            Logger.Info("Level detect tripped.");
            lock (_levelDetectGate)
            {
                if (!IsLevelTriggerEnabled)
                {
                    // No need to warn on classic because the level intentionally gets disabled if we are unloading
                    // but haven't decided on the next load magnitude yet.
                    if (GrainGageSystem != GrainGageSystem.Classic)
                    {
                        Logger.Warn("Level detect tripped when it was not expected.");
                    }

                    return;
                }

                // The trigger is cleared inside the lock before anything else. A second trip
                // reported before re-enabling then hits the early return above and does not raise
                // the event twice.
                IsLevelTriggerEnabled = false;
                // The clear-delay state is captured before DisableClearDelay resets it. This
                // remembers whether to restore the delay after the trip. DisableClearDelay returns
                // true only when a timer was running, and OR-ing that in also covers a running
                // timer whose flag was already false.
                clearDelayEnabled = IsClearDelayEnabled;
                var didDisableClearDelay = DisableClearDelay();
                clearDelayEnabled |= didDisableClearDelay;
            }

            // The event is raised outside the lock. Handlers can then call EnableLevelTrigger,
            // DisableLevelTrigger or the clear-delay methods, which issue device commands, without
            // this method holding the gate.
            if (LevelDetectTripped != null)
            {
                LevelDetectTripped(this, args);
            }

            // The re-enable choices are read only after all handlers have run, because handlers
            // set them on args.
            var reenableTrigger = args.ReenableTrigger;
            var reenableDelay = args.ReenableDelay;

            if (reenableTrigger)
            {
                var leftLevel = args.LeftLevelThresholdOverride.HasValue
                                    ? args.LeftLevelThresholdOverride.Value
                                    : LeftLevelThreshold;

                var rightLevel = args.RightLevelThresholdOverride.HasValue
                                     ? args.RightLevelThresholdOverride.Value
                                     : RightLevelThreshold;

                if (reenableDelay > 0)
                {
                    // When reenableDelay is positive, the re-enable runs on a pool thread that
                    // sleeps reenableDelay milliseconds. This method returns at once, and the
                    // trigger stays off until the sleep ends.
                    Task.Factory.StartNew(
                        () =>
                            {
                                Thread.Sleep(reenableDelay);
                                // LevelTripTrigger is read when the re-enable runs, not when the
                                // trip happened. A change made in between takes effect. The
                                // threshold overrides from args are used only for this re-enable;
                                // the stored thresholds are not changed.
                                EnableLevelTrigger(leftLevel, rightLevel, LevelTripTrigger);
                                if (clearDelayEnabled)
                                {
                                    // The clear delay is restored in deferred form after the
                                    // trigger. If the trigger command failed, the flag is set but
                                    // no timer starts until a later successful EnableLevelTrigger.
                                    EnableClearDelay(true);
                                }
                            });
                }
                else
                {
                    EnableLevelTrigger(leftLevel, rightLevel, LevelTripTrigger);

                    if (clearDelayEnabled)
                    {
                        EnableClearDelay(true);
                    }
                }
            }
            else
            {
                // Even without re-enabling the trigger, a clear delay that was on is restored in
                // deferred form. It waits for the next successful EnableLevelTrigger.
                if (clearDelayEnabled)
                {
                    Logger.InfoFormatted("Clear delay was previously enabled before level trip. Re-enabling clear delay", new object[0]);
                    EnableClearDelay(true);
                }
            }
        }

        internal virtual void RaiseTareWarning(TareWarningEventArgs args)
        {
            if (TareWarning != null)
            {
                TareWarning(this, args);
            }
        }

        internal Exception ResetAndRetryRetrievingMoistureCurve()
        {
            // Reset the analog module and then resend the command
            IDeviceCommandResult resetResult = ResetMoistureCurve(null);
            // WaitOne has no timeout here, so this blocks until the reset command completes.
            // Errors are logged and returned rather than thrown, and null means success.
            using (WaitHandle waitHandle = resetResult.CommandWaitHandle)
            {
                if (!waitHandle.WaitOne())
                {
                    var exception = new DeviceCommandException(Resource.AnalogErrorSettingsIntegrityFailedResetFailed);
                    Logger.Error(exception.Message);
                    return exception;
                }
            }

            // A wait that completed can still carry a failed command, so success is checked
            // separately.
            if (!resetResult.CompletedSuccessfully)
            {
                var exception = new DeviceCommandException(Resource.AnalogErrorSettingsIntegrityFailedResetFailed);
                Logger.Error(exception.Message);
                return exception;
            }

            // The parameterless overload is used for the retry, and its outcome is reported
            // through state.Exception.
            CommandExecutionState state = CommandExecutor.RetrieveMoistureCurve();
            if (state.Exception != null)
            {
                Logger.Error(state.Exception.Message);
                return state.Exception;
            }

            return null;
        }

        internal Exception ResetAndRetryRetrievingSettings()
        {
            Logger.Error(Resource.AnalogErrorInvalidSettingsNeedResetting);

            // Settings are reset to the defaults for GrainGageSystem before settings are read back
            // again. Errors are returned the same way as in the moisture-curve retry.
            IDeviceCommandResult resetResult = ResetSettings(null);
            using (WaitHandle waitHandle = resetResult.CommandWaitHandle)
            {
                if (!waitHandle.WaitOne())
                {
                    var exception = new DeviceCommandException(Resource.AnalogErrorSettingsIntegrityFailedResetFailed);
                    Logger.Error(exception.Message);
                    return exception;
                }
            }

            if (!resetResult.CompletedSuccessfully)
            {
                var exception = new DeviceCommandException(Resource.AnalogErrorSettingsIntegrityFailedResetFailed);
                Logger.Error(exception.Message);
                return exception;
            }

            CommandExecutionState state = CommandExecutor.RetrieveSettings();
            if (state.Exception != null)
            {
                Logger.Error(state.Exception.Message);
                return state.Exception;
            }

            return null;
        }

        /// <summary>
        /// Disables the clear delay by cancelling the clear delay timer.
        /// </summary>
        /// <returns>Returns true if a running clear delay timer was cancelled, otherwise returns false.</returns>
        public bool DisableClearDelay()
        {
            lock (_levelDetectGate)
            {
                // Returns false when no timer is running, and leaves IsClearDelayEnabled
                // unchanged. A deferred clear delay with no timer is therefore not turned off by
                // this call.
                if (_clearDelayTimer == null)
                {
                    return false;
                }

                Logger.Info("Disabling clear delay.");

                _clearDelayTimer.Dispose();
                _clearDelayTimer = null;
                IsClearDelayEnabled = false;

                return true;
            }
        }

        /// <summary>
        /// Runs on a timer thread when the clear delay expires.
        /// </summary>
        private void OnClearDelayTimerTick(object state)
        {
            bool clearDelayEnabled;
            lock (_levelDetectGate)
            {
                // DisableClearDelay returns false when another thread already disposed the timer.
                // In that case ClearDelayTriggered is not raised for a delay that was cancelled
                // while this tick was starting.
                clearDelayEnabled = DisableClearDelay();
            }

            // The level trigger is cancelled outside the gate, because it issues a device
            // command, and only when the delay was still running.
            if (clearDelayEnabled)
            {
                DisableLevelTrigger();
            }

            Logger.Info("Clear delay expired.");

            if (clearDelayEnabled)
            {
                // The delegate is copied to a local so that unsubscribing on another thread
                // between the null check and the call cannot cause a null dereference.
                var handler = ClearDelayTriggered;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }
        #region Private Methods

        private void RegisterDiagnosticProperties()
        {
            // Formatters used for some of the analog module settings.
            var defaultFormatter = new DecimalValueFormatter(5, 3) { ShowTrailingZeroes = true };
            var fourDecimalPlacesFormatter = new DecimalValueFormatter(5, 4) { ShowTrailingZeroes = true };

            // Validators used for some of the analog module settings.
            var decimalValidator = new DecimalPropertyValueValidator(float.MinValue, float.MaxValue, 3);
            var decimalValidatorFourDecimalPlaces = new DecimalPropertyValueValidator(float.MinValue, float.MaxValue, 4);
            var voltageDecimalValidator = new DecimalPropertyValueValidator(float.MinValue, float.MaxValue, 3);
            var ushortValidator = new NumericPropertyValueValidator(ushort.MinValue, ushort.MaxValue);
            var shortValidator = new NumericPropertyValueValidator(short.MinValue, short.MaxValue);

            // DevicePropertyUnits instances used for device properties specific to the analog module.
            var analogConcatenatedUnits = new DevicePropertyUnits(
                Unit.Millivolts,
                Unit.Volts,
                Unit.Volts);
            var analogMillivoltUnits = new DevicePropertyUnits(
                Unit.Microvolts,
                Unit.Millivolts,
                Unit.Millivolts);
            var analogQUnits = new DevicePropertyUnits(Unit.QValue);
            var analogCountUnits = new DevicePropertyUnits(
                Unit.None,
                Unit.None,
                Unit.None);
            var analogGramKilogramPoundUnits = new DevicePropertyUnits(
                Unit.Grams,
                Unit.Kilograms,
                Unit.Pounds);
            var analogLevelReadingUnits = new DevicePropertyUnits(
                Unit.Count,
                Unit.Count,
                Unit.Count);
            var analogTemperatureUnits = new DevicePropertyUnits(
                Unit.Celcius,
                Unit.Celcius,
                Unit.Celcius);

            // Initialize the weight poller
            WeightPoller = new AnalogWeightPoller(
                                    () => 
                                    {
                                        return RetrieveWeightData(null);
                                    });

            // Initialize the moisture poller
            var moisturePoller = new CommandDevicePropertyPoller(() => 
                {
                    return RetrieveMoistureData(null); 
                }, 
                MoisturePropertyName);

            // Initialize the level poller
            var levelPoller = new CommandDevicePropertyPoller(() => 
                {
                    return RetrieveLevelReadings(null); 
                }, 
                "Level Readings");

            // Register Weight diagnostic properties.
            IDeviceProperty weight = RegisterProperty(
                                        WeightPropertyName,
                                        "Weight",
                                        new DevicePropertyMetadata(Resource.Weight),
                                        new DevicePropertyValueMetadata(
                                            GrainGageDataUnits.WeightDataSourceValidator,
                                            GrainGageDataUnits.WeightDataSourceFormatter,
                                            _weightFunc,
                                            GrainGageDataUnits.WeightDataSourceUnits))
                                    .AsDataSource()
                                    .AsDiagnostic(WeightPoller, ReservedPropertyGroupings.WeightGroupings);
            weight.SortOrder = -1;

            RegisterProperty(
                () => WeightTareCheck,
                new DevicePropertyMetadata(Resource.WeightTareCheck, true),
                new DevicePropertyValueMetadata(
                    GrainGageDataUnits.WeightDataSourceValidator,
                    GrainGageDataUnits.WeightDataSourceFormatter,
                    GrainGageDataUnits.WeightDataSourceUnits))
                .AsDiagnostic()
                .AsDependency(weight)
                .AsDiagnostic(ReservedPropertyGroupings.WeightGroupings);

            RegisterProperty(
                UncompensatedWeightPropertyName,
                new DevicePropertyMetadata(Resource.AnalogUncompensatedWeightPropertyDescription, true),
                new DevicePropertyValueMetadata(
                    GrainGageDataUnits.WeightDataSourceValidator,
                    GrainGageDataUnits.WeightDataSourceFormatter,
                    _weightFunc,
                    GrainGageDataUnits.WeightDataSourceUnits))
                .AsDiagnostic()
               .AsDependency(weight, new[] { ReservedPropertyGroupings.WeightCategory })
               .AsDiagnostic(WeightPoller);

            // The weight tare has no refresh function; its value comes from other replies.
            RegisterProperty(
                WeightTarePropertyName,
                new DevicePropertyMetadata(Resource.AnalogWeightTarePropertyDescription, true),
                new DevicePropertyValueMetadata(
                     GrainGageDataUnits.WeightDataSourceValidator,
                    GrainGageDataUnits.WeightDataSourceFormatter,
                    null,
                    GrainGageDataUnits.WeightDataSourceUnits))
                .AsDiagnostic(ReservedPropertyGroupings.WeightCategory);

            RegisterProperty(
                LoadCell1VoltagePropertyName,
                new DevicePropertyMetadata(Resource.AnalogLoadCell1VoltagePropertyDescription),
                new DevicePropertyValueMetadata(null, defaultFormatter, _weightFunc, analogMillivoltUnits))
                .AsDiagnostic(WeightPoller, ReservedPropertyGroupings.WeightGroupings)
                .AsDependency(weight);
            RegisterProperty(
                LoadCell2VoltagePropertyName,
                new DevicePropertyMetadata(Resource.AnalogLoadCell2VoltagePropertyDescription),
                new DevicePropertyValueMetadata(null, defaultFormatter, _weightFunc, analogMillivoltUnits))
                .AsDiagnostic(WeightPoller, ReservedPropertyGroupings.WeightGroupings)  
                .AsDependency(weight);
            RegisterProperty(
                LoadCell3VoltagePropertyName,
                new DevicePropertyMetadata(Resource.AnalogLoadCell3VoltagePropertyDescription),
                new DevicePropertyValueMetadata(null, defaultFormatter, _weightFunc, analogMillivoltUnits))
                .AsDiagnostic(WeightPoller, ReservedPropertyGroupings.WeightGroupings)  
                .AsDependency(weight);
            RegisterProperty(
                "Q",
                new DevicePropertyMetadata(Resource.AnalogQPropertyDescription),
                new DevicePropertyValueMetadata(decimalValidator, defaultFormatter, _weightFunc, analogQUnits))
                .AsDiagnostic(WeightPoller, ReservedPropertyGroupings.WeightGroupings)  
                .AsDependency(weight);

            // Q tare has no refresh function and is set only from settings or tare replies.
            RegisterProperty(
                QTarePropertyName,
                new DevicePropertyMetadata(Resource.AnalogQTarePropertyDescription, true),
                new DevicePropertyValueMetadata(decimalValidator, defaultFormatter))    
                .AsDiagnostic(WeightPoller, ReservedPropertyGroupings.WeightCategory);
            RegisterProperty(
                SlopeAndMotionVoltagePropertyName,
                new DevicePropertyMetadata(Resource.AnalogSlopeAndMotionVoltagePropertyDescription),
                new DevicePropertyValueMetadata(decimalValidator, defaultFormatter, _weightFunc, analogConcatenatedUnits))
                .AsDiagnostic(WeightPoller, ReservedPropertyGroupings.WeightGroupings);
            RegisterProperty(
                SlopeAndMotion1GVoltagePropertyName,
                new DevicePropertyMetadata(Resource.AnalogSlopeAndMotion1GVoltagePropertyDescription),
                new DevicePropertyValueMetadata(decimalValidator, defaultFormatter, analogConcatenatedUnits))
                .AsDiagnostic()
                .AsDiagnostic(ReservedPropertyGroupings.WeightGroupings);

            // Register Moisture diagnostic properties.
            IDeviceProperty moisture = RegisterProperty(
                MoisturePropertyName,
                "Moisture",
                new DevicePropertyMetadata(Resource.Moisture),
                new DevicePropertyValueMetadata(
                    GrainGageDataUnits.MoistureDataSourceValidator,
                    GrainGageDataUnits.MoistureDataSourceFormatter,
                    _moistureFunc,
                    GrainGageDataUnits.MoistureDataSourceUnits))
                .AsDataSource()
                .AsDiagnostic(moisturePoller, ReservedPropertyGroupings.MoistureGroupings);

            moisture.SortOrder = -1;

            RegisterProperty(
                () => MoistureTareCheck,
                new DevicePropertyMetadata(Resource.MoistureTareCheck, true),
                new DevicePropertyValueMetadata(
                    GrainGageDataUnits.MoistureDataSourceValidator,
                    GrainGageDataUnits.MoistureDataSourceFormatter,
                    GrainGageDataUnits.MoistureDataSourceUnits))
                .AsDiagnostic()
                .AsDependency(moisture)
                .AsDiagnostic(ReservedPropertyGroupings.MoistureGroupings);

            RegisterProperty(
                MoistureVoltagePropertyName,
                new DevicePropertyMetadata(Resource.AnalogMoistureVoltagePropertyDescription),
                new DevicePropertyValueMetadata(
                    decimalValidator, defaultFormatter, _moistureFunc, analogConcatenatedUnits))
                .AsDiagnostic(moisturePoller, ReservedPropertyGroupings.MoistureGroupings)
               .AsDependency(moisture);

            RegisterProperty(
                AbsoluteMoistureVoltagePropertyName,
                new DevicePropertyMetadata(Resource.AnalogAbsoluteMoistureVoltagePropertyDescription),
                new DevicePropertyValueMetadata(
                    decimalValidator, defaultFormatter, _moistureFunc, analogConcatenatedUnits))
                .AsDiagnostic(moisturePoller, ReservedPropertyGroupings.MoistureGroupings)
               .AsDependency(moisture);

            RegisterProperty(
                MoistureTareVoltagePropertyName,
                new DevicePropertyMetadata(Resource.AnalogMoistureTareVoltageDescription, true),
                new DevicePropertyValueMetadata(decimalValidator, defaultFormatter, analogConcatenatedUnits))
                .AsDiagnostic(ReservedPropertyGroupings.MoistureCategory);

            RegisterProperty(
                AccelerometerEopPropertyName,
                new DevicePropertyMetadata(Resource.AccelerometerEop, true),
                new DevicePropertyValueMetadata(_weightFunc, analogCountUnits))
                .AsDiagnostic(WeightPoller, ReservedPropertyGroupings.WeightCategory)
                .AsDependency(weight);

            RegisterProperty(
                CompensatedWeightEopPropertyName,
                new DevicePropertyMetadata(Resource.CompensatedWeightEop, true),
                new DevicePropertyValueMetadata(_weightFunc, analogCountUnits))
                .AsDiagnostic(WeightPoller, ReservedPropertyGroupings.WeightCategory)
                .AsDependency(weight);
            RegisterProperty(
                CompensatedTestWeightEopPropertyName,
                new DevicePropertyMetadata(Resource.CompensatedTestWeightEop, true),
                new DevicePropertyValueMetadata(_weightFunc, analogCountUnits))
                .AsDiagnostic(WeightPoller, ReservedPropertyGroupings.WeightCategory)
                .AsDependency(weight);
            RegisterProperty(
                UncompensatedWeightEopPropertyName,
                new DevicePropertyMetadata(Resource.UncompensatedWeightEop, true),
                new DevicePropertyValueMetadata(_weightFunc, analogCountUnits))
                .AsDiagnostic(WeightPoller, ReservedPropertyGroupings.WeightCategory)
                .AsDependency(weight);
            RegisterProperty(
                UncompensatedTestWeightEopPropertyName,
                new DevicePropertyMetadata(Resource.UncompensatedTestWeightEop, true),
                new DevicePropertyValueMetadata(_weightFunc, analogCountUnits))
               .AsDiagnostic(WeightPoller, ReservedPropertyGroupings.WeightCategory)
               .AsDependency(weight);

            RegisterProperty(
                WeightErrorStatusPropertyName,
                new DevicePropertyMetadata(Resource.AnalogWeightHealthStatusPropertyDisplayName, true),
                new DevicePropertyValueMetadata(new WeightErrorStatusValidator(), _weightFunc))
                .AsDiagnostic(WeightPoller, ReservedPropertyGroupings.WeightCategory)
                .AsDependency(weight);

            RegisterProperty(
                ProbeTemperaturePropertyName,
                new DevicePropertyMetadata(Resource.AnalogMoistureProbeTempPropertyDisplayName),
                new DevicePropertyValueMetadata(decimalValidator, defaultFormatter, _moistureFunc, analogTemperatureUnits))
                .AsDiagnostic(moisturePoller, ReservedPropertyGroupings.MoistureCategory)
               .AsDependency(moisture);

            RegisterProperty(
                SupplyVoltagePropertyName,
                new DevicePropertyMetadata(Resource.AnalogSupplyVoltagePropertyDisplayName, true),
                new DevicePropertyValueMetadata(decimalValidator, defaultFormatter, _moistureFunc, analogConcatenatedUnits))
                .AsDiagnostic(moisturePoller, ReservedPropertyGroupings.MoistureCategory)
               .AsDependency(moisture);
            RegisterProperty(
                EMVoltagePropertyName,
                new DevicePropertyMetadata(Resource.AnalogEmVoltagePropertyDisplayName),
                new DevicePropertyValueMetadata(decimalValidator, defaultFormatter, _moistureFunc, analogConcatenatedUnits))
                .AsDiagnostic(moisturePoller, ReservedPropertyGroupings.MoistureCategory)
               .AsDependency(moisture);
            RegisterProperty(
                EMTareVoltagePropertyName,
                new DevicePropertyMetadata(Resource.AnalogEmTareVoltagePropertyDisplayName, true),
                new DevicePropertyValueMetadata(decimalValidator, defaultFormatter, analogConcatenatedUnits))
                .AsDiagnostic(ReservedPropertyGroupings.MoistureCategory);
            RegisterProperty(
                EMFrequencyPropertyName,
                new DevicePropertyMetadata(Resource.AnalogEmFrequencePropertyDisplayName),
                new DevicePropertyValueMetadata(
                    decimalValidatorFourDecimalPlaces,
                    fourDecimalPlacesFormatter,
                    _moistureFunc,
                    new DevicePropertyUnits(Unit.Megahertz)))
                .AsDiagnostic(moisturePoller, ReservedPropertyGroupings.MoistureCategory)
               .AsDependency(moisture);
            RegisterProperty(
                EMTareFrequencyPropertyName,
                new DevicePropertyMetadata(Resource.AnalogEmTareFrequencePropertyDisplayName, true),
                new DevicePropertyValueMetadata(
                   decimalValidatorFourDecimalPlaces,
                   fourDecimalPlacesFormatter,
                   new DevicePropertyUnits(Unit.Megahertz)))
                .AsDiagnostic(ReservedPropertyGroupings.MoistureCategory);
            RegisterProperty(
                MoistureErrorStatusPropertyName,
                new DevicePropertyMetadata(Resource.AnalogMoistureHealthStatusPropertyDisplayName, true),
                new DevicePropertyValueMetadata(new MoistureErrorStatusValidator(), _moistureFunc))
                .AsDiagnostic(moisturePoller, ReservedPropertyGroupings.MoistureCategory)
               .AsDependency(moisture);

            RegisterProperty(
                EMTestWeightPropertyName,
                new DevicePropertyMetadata(Resource.AnalogEmTestWeightPropertyDisplayName),
                new DevicePropertyValueMetadata(
                   GrainGageDataUnits.TestWeightDataSourceValidator,
                   GrainGageDataUnits.TestWeightDataSourceFormatter,
                   _moistureFunc,
                   GrainGageDataUnits.TestWeightDataSourceUnits))
                .AsDataSource()
                .AsDiagnostic(moisturePoller, ReservedPropertyGroupings.TestWeightGroupings);

            RegisterProperty(
                GHMTestWeightPropertyName,
                new DevicePropertyMetadata(Resource.AnalogGhmTestWeightPropertyDisplayName),
                new DevicePropertyValueMetadata(
                    GrainGageDataUnits.TestWeightDataSourceValidator,
                    GrainGageDataUnits.TestWeightDataSourceFormatter,
                    _weightFunc,
                    GrainGageDataUnits.TestWeightDataSourceUnits))
                .AsDataSource()
                .AsDiagnostic(WeightPoller, ReservedPropertyGroupings.TestWeightGroupings);

            RegisterProperty(
                LeftLevelReadingPropertyName,
                new DevicePropertyMetadata(Resource.AnalogLeftLevelReadingPropertyDisplayName),
                new DevicePropertyValueMetadata(ushortValidator, _levelFunc, analogLevelReadingUnits))
                .AsDiagnostic(levelPoller, ReservedPropertyGroupings.LevelCategory);
            RegisterProperty(
                LeftLevelTarePropertyName,
                new DevicePropertyMetadata(Resource.AnalogLeftLevelTarePropertyDisplayName, true),
                new DevicePropertyValueMetadata(shortValidator, analogLevelReadingUnits))
                .AsDiagnostic(ReservedPropertyGroupings.LevelCategory);
            RegisterProperty(
                RightLevelReadingPropertyName,
                new DevicePropertyMetadata(Resource.AnalogRightLevelReadingPropertyDisplayName),
                new DevicePropertyValueMetadata(ushortValidator, _levelFunc, analogLevelReadingUnits))
                .AsDiagnostic(levelPoller, ReservedPropertyGroupings.LevelCategory);
            RegisterProperty(
                RightLevelTarePropertyName,
                new DevicePropertyMetadata(Resource.AnalogRightLevelTarePropertyDisplayName, true),
                new DevicePropertyValueMetadata(shortValidator, analogLevelReadingUnits))
                .AsDiagnostic(ReservedPropertyGroupings.LevelCategory);

            RegisterProperty(
                CalibrationWeightPropertyName,
                new DevicePropertyMetadata(Resource.CalibrationWeightPropertyDisplayName),
                new DevicePropertyValueMetadata(
                    new DecimalPropertyValueValidator(0, ushort.MaxValue, 3),
                    new DecimalValueFormatter(6, 2) { ShowTrailingZeroes = true },
                    _settingsFunc,
                    new DevicePropertyUnits(Unit.Grams, Unit.Kilograms, Unit.Pounds)));

            // The curve name is a detached string property. It is updated only by the
            // MoistureCurve setter, not read from the device.
            RegisterDetachedProperty<string>(
                MoistureCurveNamePropertyName,
                new DevicePropertyMetadata(Resource.MoistureCurve))
            .AsDiagnostic(moisturePoller, ReservedPropertyGroupings.MoistureCategory);
        }

        protected internal void RegisterRight2LevelProperties()
        {
            // Validators used for some of the analog module settings.
            var ushortValidator = new NumericPropertyValueValidator(ushort.MinValue, ushort.MaxValue);
            var shortValidator = new NumericPropertyValueValidator(short.MinValue, short.MaxValue);

            // DevicePropertyUnits instances used for device properties specific to the analog module.
            var analogLevelReadingUnits = new DevicePropertyUnits(
                Unit.Count,
                Unit.Count,
                Unit.Count);

            // Initialize the level poller
            var levelPoller = new CommandDevicePropertyPoller(() =>
            {
                return RetrieveLevelReadings(null);
            },
            "Level Readings");
            // This method may be called more than once. Existing registrations are kept and only
            // logged. The poller created above is then left unused.
            if (!HasProperty(Right2LevelReadingPropertyName))
            {
                RegisterProperty(
                Right2LevelReadingPropertyName,
                new DevicePropertyMetadata("Right 2"),
                new DevicePropertyValueMetadata(ushortValidator, _levelFunc, analogLevelReadingUnits))
                .AsDiagnostic(levelPoller, ReservedPropertyGroupings.LevelCategory);
            }
            else
            {
                Logger.WarnFormatted("The property {0} is already registered", Right2LevelReadingPropertyName);
            }

            if (!HasProperty(Right2LevelTarePropertyName))
            {
                RegisterProperty(
                Right2LevelTarePropertyName,
                new DevicePropertyMetadata("Right 2 Level Tare", true),
                new DevicePropertyValueMetadata(shortValidator, analogLevelReadingUnits))
                .AsDiagnostic(ReservedPropertyGroupings.LevelCategory);
            }
            else
            {
                Logger.WarnFormatted("The property {0} is already registered", Right2LevelTarePropertyName);
            }
        }
        #endregion

        public IDeviceProperty ProbeTemperatureProperty
        {
            get { return GetProperty(ProbeTemperaturePropertyName); }
        }

        public IDeviceProperty MoistureVoltageProperty
        {
            get { return GetProperty(MoistureVoltagePropertyName); }
        }

        private void RegisterSettingProperties()
        {
            // Validators used for some of the analog module settings.
            var decimalValidator = new DecimalPropertyValueValidator(float.MinValue, float.MaxValue, 3);
            var shortValidator = new NumericPropertyValueValidator(short.MinValue, short.MaxValue);
            // Level thresholds, and the level close threshold, are limited to 0..2000.
            var levelValidator = new NumericPropertyValueValidator(0, 2000);
            // The clear delay, hopper delay and weight hold-off time all share a 0..9000 range.
            var delayValidator = new NumericPropertyValueValidator(0, 9000);
            // The moisture tare warning is limited to
            // MoistureTareWarningLow..MoistureTareWarningHigh (0.3 to 2.0 percent) with 3
            // decimals.
            var moistureTareWarningValidator = new DecimalPropertyValueValidator(MoistureTareWarningLow, MoistureTareWarningHigh, 3);

            // Formatters used for some of the analog module settings.
            var defaultFormatter = new DecimalValueFormatter(6, 3) { ShowTrailingZeroes = true };
            var tripTriggerFormatter = new TripTriggerPickListFormatter();

            // PickList formatters used to display selection options for this module.
            var optimizationFormatter = new AnalogOptimizationPickListFormatter();
            
            // DevicePropertyUnits instances used for device properties specific to the analog module.
            var weighTimeUnit = new DevicePropertyUnits(
                Unit.Milliseconds,
                Unit.Milliseconds,
                Unit.Milliseconds);
            var analogLevelReadingUnits = new DevicePropertyUnits(
                Unit.Count,
                Unit.Count,
                Unit.Count);
            var clearDelayUnitOfMeasurement = new DevicePropertyUnits(
                Unit.Milliseconds,
                Unit.Milliseconds,
                Unit.Milliseconds);
            var analogMilliliterCubicInch = new DevicePropertyUnits(
                Unit.CubicCentimeters,
                Unit.CubicCentimeters,
                Unit.CubicInches);
            var analogGramKilogramPoundUnits = new DevicePropertyUnits(
                Unit.Grams,
                Unit.Kilograms,
                Unit.Pounds);

            RegisterProperty(
                LeftLevelThresholdPropertyName,
                new DevicePropertyMetadata(
                    Resource.AnalogLeftLevelThresholdPropertyDisplayName, Resource.LeftLevelThreshold_Description),
                new DevicePropertyValueMetadata(levelValidator, analogLevelReadingUnits))
                .AsSetting(ReservedPropertyGroupings.LevelSensorGrouping);

            RegisterProperty(
                RightLevelThresholdPropertyName,
                new DevicePropertyMetadata(
                    Resource.AnalogRightLevelThresholdPropertyDisplayName, Resource.RightLevelThreshold_Description),
                new DevicePropertyValueMetadata(levelValidator, analogLevelReadingUnits))
                .AsSetting(ReservedPropertyGroupings.LevelSensorGrouping);

            RegisterProperty(
                LevelClearDelayPropertyName,
                new DevicePropertyMetadata(
                    Resource.AnalogLevelClearDelayPropertyDisplayName, Resource.LevelClearDelay_Description),
                new DevicePropertyValueMetadata(delayValidator, clearDelayUnitOfMeasurement))
                .AsSetting(ReservedPropertyGroupings.LevelSensorGrouping);

            RegisterProperty(
                LevelTripSourcePropertyName,
                new DevicePropertyMetadata(
                    Resource.AnalogLevelTripSourcePropertyDisplayName, Resource.LevelTripTrigger_Description),
                new DevicePropertyValueMetadata(tripTriggerFormatter))
                .AsSetting(ReservedPropertyGroupings.LevelSensorGrouping);

            RegisterProperty(
                LoadCellCountPropertyName,
                new DevicePropertyMetadata(
                    Resource.AnalogLoadCellCountPropertyDisplayName, Resource.LoadCellCount_Description),
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(1, 4), _settingsFunc, null))
                .AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);

            // Initilize the default to be one load cell.  Otherwise it will default to zero
            // which is not a valid setting.
            LoadCellCount = 1;

            // The weigh time is limited to WeighTimeLow..WeighTimeHigh (200..2000 ms). It is sent
            // with every weight, tare and weight-tare-check command.
            RegisterProperty(
                WeighTimePropertyName,
                new DevicePropertyMetadata(
                    Resource.AnalogWeightTimePropertyDisplayName, Resource.WeighTime_Description),
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(WeighTimeLow, WeighTimeHigh),
                    _settingsFunc,
                    weighTimeUnit))
                .AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);

            RegisterProperty(
                    SlopeAndMotionCompensationEnabledPropertyName,
                    new DevicePropertyMetadata(
                        Resource.AnalogSlopeAndMotionCompensationPropertyDisplayName,
                        Resource.SlopeAndMotionCompensationEnabled_Description),
                    new DevicePropertyValueMetadata(new YesNoBooleanFormatter(), _settingsFunc))
                .AsSetting(ReservedPropertyGroupings.WeightSensorGrouping)
                .AsDiagnostic(ReservedPropertyGroupings.WeightCategory);

            RegisterProperty(
                OptimizationPropertyName,
                new DevicePropertyMetadata(Resource.AnalogOptimizationPropertyDisplayName),
                new DevicePropertyValueMetadata(optimizationFormatter, _settingsFunc));

            RegisterProperty(
                LoadCell1CoefficientPropertyName,
                new DevicePropertyMetadata(
                    Resource.AnalogLoadCell1CoefficientPropertyDisplayName,
                    Resource.LoadCell1Coefficient_Description),
                new DevicePropertyValueMetadata(decimalValidator, defaultFormatter, _settingsFunc, null))
                .AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);
            RegisterProperty(
                LoadCell2CoefficientPropertyName,
                new DevicePropertyMetadata(
                    Resource.AnalogLoadCell2CoefficientPropertyDisplayName,
                    Resource.LoadCell2Coefficient_Description),
                new DevicePropertyValueMetadata(decimalValidator, defaultFormatter, _settingsFunc, null))
                .AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);
            RegisterProperty(
                LoadCell3CoefficientPropertyName,
                new DevicePropertyMetadata(
                    Resource.AnalogLoadCell3CoefficientPropertyDisplayName,
                    Resource.LoadCell3Coefficient_Description),
                new DevicePropertyValueMetadata(decimalValidator, defaultFormatter, _settingsFunc, null))
                .AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);

            RegisterProperty(
                SlopeAndMotionOffsetPropertyName,
                new DevicePropertyMetadata(Resource.AnalogSlopeAndMotionZeroGOffsetPropertyDisplayName, true),
                new DevicePropertyValueMetadata(shortValidator, _settingsFunc, null));
                    
            RegisterProperty(
                WeightTareWarningPropertyName,
                new DevicePropertyMetadata(
                    Resource.AnalogWeightTareWarningPropertyDisplayName, Resource.WeightTareWarningThreshold_Description),
                new DevicePropertyValueMetadata(
                    new DecimalPropertyValueValidator(0, short.MaxValue, 3), 
                    defaultFormatter, 
                    _settingsFunc, 
                    analogGramKilogramPoundUnits))
                .AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);

            RegisterProperty(
                MoistureTareWarningPropertyName,
                new DevicePropertyMetadata(
                    Resource.AnalogMoistureTareWarningPropertyDisplayName, Resource.MoistureTareWarning_Description),
                new DevicePropertyValueMetadata(moistureTareWarningValidator, 
                    defaultFormatter, 
                    _settingsFunc, 
                    new DevicePropertyUnits(Unit.Percent)))
                .AsSetting(ReservedPropertyGroupings.MoistureSensorGrouping);
                    
            RegisterProperty(
                TestWeightVolumePropertyName,
                new DevicePropertyMetadata(Resource.AnalogTestWeightChamberVolumePropertyDisplayName),
                new DevicePropertyValueMetadata(
                    new DecimalPropertyValueValidator(0, ushort.MaxValue, 3), 
                    new DecimalValueFormatter(6, 0), 
                    _settingsFunc,
                    analogMilliliterCubicInch));
            
            RegisterProperty(
                HopperDelayPropertyName,
                new DevicePropertyMetadata(
                    Resource.AnalogHopperDelayPropertyDisplayName, Resource.HopperDelay_Description),
                new DevicePropertyValueMetadata(delayValidator, weighTimeUnit))
                .AsSetting(ReservedPropertyGroupings.LevelSensorGrouping);

            RegisterProperty(
                LevelCloseThresholdPropertyName,
                new DevicePropertyMetadata(
                    Resource.AnalogLevelCloseThresholdPropertyDisplayName, Resource.LevelCloseThreshold_Description),
                new DevicePropertyValueMetadata(levelValidator, analogLevelReadingUnits))
                .AsSetting(ReservedPropertyGroupings.LevelSensorGrouping);

            RegisterProperty(
                WeightHoldOffTimePropertyName,
                new DevicePropertyMetadata(
                    Resource.AnalogWeightHoldOffPropertyDisplayName,
                    Resource.WeightHoldOffTimer_description),
                new DevicePropertyValueMetadata(delayValidator, weighTimeUnit))
                .AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);
        }

        #region Utilities

        private void SetLevelReadingPollThrottle(int interval)
        {
            int intervalToSetTo = interval;
            // Values below MinimumLevelReadingPollThrottle (100 ms) are raised to it. Only the
            // left and right readings are throttled here; Right 2 keeps its own poller setting.
            if (interval < MinimumLevelReadingPollThrottle)
            {
                intervalToSetTo = MinimumLevelReadingPollThrottle;
            }

            SetDiagnosticPollingThrottle(LeftLevelReadingPropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(RightLevelReadingPropertyName, intervalToSetTo);
        }

        private void SetMoisturePollThrottle(int interval)
        {
            int intervalToSetTo = interval;
            // Moisture properties poll no faster than MinimumMoisturePollThrottle (1000 ms).
            if (interval < MinimumMoisturePollThrottle)
            {
                intervalToSetTo = MinimumMoisturePollThrottle;
            }

            SetDiagnosticPollingThrottle(ProbeTemperaturePropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(SupplyVoltagePropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(EMVoltagePropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(EMFrequencyPropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(MoistureVoltagePropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(MoistureErrorStatusPropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(EMTestWeightPropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(MoisturePropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(AbsoluteMoistureVoltagePropertyName, intervalToSetTo);
        }

        /// <summary>
        /// The same interval is applied to every weight-derived property, so they are all polled
        /// together.
        /// </summary>
        private void SetWeightPollThrottle(int interval)
        {
            int intervalToSetTo = interval;
            // The weight poll interval can never be shorter than the weigh time plus WeighTimeLow
            // (200 ms). For example, a WeighTime of 1000 gives at least 1200. The 100 set in the
            // constructor is always raised to at least 200.
            var minWeightPollThrottle = WeighTime + WeighTimeLow;

            if (interval < minWeightPollThrottle)
            {
                intervalToSetTo = minWeightPollThrottle;
            }

            SetDiagnosticPollingThrottle(UncompensatedWeightPropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(QPropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(AccelerometerEopPropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(CompensatedWeightEopPropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(CompensatedTestWeightEopPropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(UncompensatedWeightEopPropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(UncompensatedTestWeightEopPropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(LoadCell1VoltagePropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(LoadCell2VoltagePropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(LoadCell3VoltagePropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(WeightErrorStatusPropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(WeightPropertyName, intervalToSetTo);
            SetDiagnosticPollingThrottle(GHMTestWeightPropertyName, intervalToSetTo);
        }

        protected virtual void RaiseOverwriteMoistureCurve(OverwriteMoistureCurveEventArgs e)
        {
            var handler = OverwriteMoistureCurve;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion
    }
}
