namespace ELBELIA.Devices.HM800.Modules
{
    using System;
    using System.Linq.Expressions;

    using ELBELIA.Devices;
    using ELBELIA.Devices.Commands;
    using ELBELIA.Devices.DeviceProperties;
    using ELBELIA.Devices.HM800.Commands.Executors;
    using ELBELIA.Devices.HM800.Commands.Handlers;
    using ELBELIA.Devices.Properties;

    /// <summary>
    /// Tilt Settings Module
    /// </summary>
    public class DspTiltSettingsModule : DeviceModule
    {
        #region Static & Constant Members

        /// <summary>
        /// The PlotWeightA property name
        /// </summary>
        public const string PlotWeightAPropertyName = "PlotWeightA";

        /// <summary>
        /// The PlotWeightB property name
        /// </summary>
        public const string PlotWeightBPropertyName = "PlotWeightB";

        /// <summary>
        /// The PlotWeightC property name
        /// </summary>
        public const string PlotWeightCPropertyName = "PlotWeightC";

        /// <summary>
        /// The PlotWeightD property name
        /// </summary>
        public const string PlotWeightDPropertyName = "PlotWeightD";

        /// <summary>
        /// The TestWeightA property name
        /// </summary>
        public const string TestWeightAPropertyName = "TestWeightA";

        /// <summary>
        /// The TestWeightB property name
        /// </summary>
        public const string TestWeightBPropertyName = "TestWeightB";

        /// <summary>
        /// The TestWeightC property name
        /// </summary>
        public const string TestWeightCPropertyName = "TestWeightC";

        /// <summary>
        /// The TestWeightD property name
        /// </summary>
        public const string TestWeightDPropertyName = "TestWeightD";

        /// <summary>
        /// The ModuleAX property name
        /// </summary>
        public const string ModuleAXPropertyName = "ModuleAX";

        /// <summary>
        /// The ModuleAY property name
        /// </summary>
        public const string ModuleAYPropertyName = "ModuleAY";

        /// <summary>
        /// The ModuleAZ property name
        /// </summary>
        public const string ModuleAZPropertyName = "ModuleAZ";

        /// <summary>
        /// The ModuleDX property name
        /// </summary>
        public const string ModuleDXPropertyName = "ModuleDX";

        /// <summary>
        /// The ModuleBX property name
        /// </summary>
        public const string ModuleBXPropertyName = "ModuleBX";

        /// <summary>
        /// The ModuleBY property name
        /// </summary>
        public const string ModuleBYPropertyName = "ModuleBY";

        /// <summary>
        /// The ModuleBZ property name
        /// </summary>
        public const string ModuleBZPropertyName = "ModuleBZ";

        /// <summary>
        /// The ModuleDY property name
        /// </summary>
        public const string ModuleDYPropertyName = "ModuleDY";

        /// <summary>
        /// The ModuleCX property name
        /// </summary>
        public const string ModuleCXPropertyName = "ModuleCX";

        /// <summary>
        /// The ModuleCY property name
        /// </summary>
        public const string ModuleCYPropertyName = "ModuleCY";

        /// <summary>
        /// The ModuleCZ property name
        /// </summary>
        public const string ModuleCZPropertyName = "ModuleCZ";

        /// <summary>
        /// The ModuleDZ property name
        /// </summary>
        public const string ModuleDZPropertyName = "ModuleDZ";

        #endregion

        #region Fields

        private readonly DspTiltSettingsCommandExecutor _commandExecutor;
        private readonly DspModule _dspModule;

        private DevicePropertyGrouping _infoGrouping;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DspTiltSettingsModule"/> class.
        /// </summary>
        /// <param name="commandExecutor">The command executor.</param>
        /// <param name="dspModule">The DSP module.</param>
        public DspTiltSettingsModule(DspTiltSettingsCommandExecutor commandExecutor, DspModule dspModule)
        {
            // Both dependencies are required. The constructor registers handlers on dspModule at
            // once and would fail on null.
            if (commandExecutor == null)
            {
                throw new ArgumentNullException("commandExecutor");
            }

            if (dspModule == null)
            {
                throw new ArgumentNullException("dspModule");
            }

            _commandExecutor = commandExecutor;
            _dspModule = dspModule;

            // Both retrieve handlers are registered on the same reply code, 120, on the DSP
            // module's executor rather than on this module's own executor. Any code that
            // dispatches replies must tell chassis replies from module replies by more than the
            // code alone.
            _dspModule.CommandExecutor
                .RegisterReplyHandler(Commands.CanCommandId.TiltSettingsGet, new DspRetrieveChassisCalibrationsHandler(this));

            _dspModule.CommandExecutor
                .RegisterReplyHandler(Commands.CanCommandId.TiltSettingsGet, new DspRetrieveModuleCalibrationsHandler(this));

            // Reset replies arrive on code 113 and store replies on code 121. These values must
            // match what DspTiltSettingsCommandExecutor sends.
            _dspModule.CommandExecutor
                .RegisterReplyHandler(Commands.CanCommandId.TiltSettingsClear, new TiltCalibrationResetHandler(this));

            _dspModule.CommandExecutor
                .RegisterReplyHandler(Commands.CanCommandId.TiltSettingsSet, new TiltCalibrationStoreHandler(this));

            // Module properties are registered before chassis properties.
            // RegisterPropertiesAsSettings and the status logic in RaiseDevicePropertyChanged look
            // up these names, so they must be registered before either runs.
            RegisterModuleCalibrationProperties();
            RegisterChassisCalibrationProperties();
        }

        #endregion

        #region Public Properties

        #region ModuleAx

        /// <summary>
        /// Gets or sets the module A x.
        /// </summary>
        public double ModuleAX
        {
            get { return GetPropertyValue<double>(ModuleAXPropertyName); }
            set { SetPropertyValue(ModuleAXPropertyName, value); }
        }

        #endregion

        #region ModuleAY

        /// <summary>
        /// Gets or sets the module A Y.
        /// </summary>
        public double ModuleAY
        {
            get { return GetPropertyValue<double>(ModuleAYPropertyName); }
            set { SetPropertyValue(ModuleAYPropertyName, value); }
        }

        #endregion

        #region ModuleAZ

        /// <summary>
        /// Gets or sets the module A Z.
        /// </summary>
        public double ModuleAZ
        {
            get { return GetPropertyValue<double>(ModuleAZPropertyName); }
            set { SetPropertyValue(ModuleAZPropertyName, value); }
        }

        #endregion

        #region ModuleDX

        /// <summary>
        /// Gets or sets the module D X.
        /// </summary>
        public double ModuleDX
        {
            get { return GetPropertyValue<double>(ModuleDXPropertyName); }
            set { SetPropertyValue(ModuleDXPropertyName, value); }
        }

        #endregion

        #region ModuleBX

        /// <summary>
        /// Gets or sets the module B X.
        /// </summary>
        public double ModuleBX
        {
            get { return GetPropertyValue<double>(ModuleBXPropertyName); }
            set { SetPropertyValue(ModuleBXPropertyName, value); }
        }

        #endregion

        #region ModuleBY

        /// <summary>
        /// Gets or sets the module B Y.
        /// </summary>
        public double ModuleBY
        {
            get { return GetPropertyValue<double>(ModuleBYPropertyName); }
            set { SetPropertyValue(ModuleBYPropertyName, value); }
        }

        #endregion

        #region ModuleBZ

        /// <summary>
        /// Gets or sets the module B Z.
        /// </summary>
        public double ModuleBZ
        {
            get { return GetPropertyValue<double>(ModuleBZPropertyName); }
            set { SetPropertyValue(ModuleBZPropertyName, value); }
        }

        #endregion

        #region ModuleDY

        /// <summary>
        /// Gets or sets the module D Y.
        /// </summary>
        public double ModuleDY
        {
            get { return GetPropertyValue<double>(ModuleDYPropertyName); }
            set { SetPropertyValue(ModuleDYPropertyName, value); }
        }

        #endregion

        #region ModuleCX

        /// <summary>
        /// Gets or sets the module C X.
        /// </summary>
        public double ModuleCX
        {
            get { return GetPropertyValue<double>(ModuleCXPropertyName); }
            set { SetPropertyValue(ModuleCXPropertyName, value); }
        }

        #endregion

        #region ModuleCY

        /// <summary>
        /// Gets or sets the module C Y.
        /// </summary>
        public double ModuleCY
        {
            get { return GetPropertyValue<double>(ModuleCYPropertyName); }
            set { SetPropertyValue(ModuleCYPropertyName, value); }
        }

        #endregion

        #region ModuleCZ

        /// <summary>
        /// Gets or sets the module C Z.
        /// </summary>
        public double ModuleCZ
        {
            get { return GetPropertyValue<double>(ModuleCZPropertyName); }
            set { SetPropertyValue(ModuleCZPropertyName, value); }
        }

        #endregion

        #region ModuleDZ

        /// <summary>
        /// Gets or sets the module D Z.
        /// </summary>
        public double ModuleDZ
        {
            get { return GetPropertyValue<double>(ModuleDZPropertyName); }
            set { SetPropertyValue(ModuleDZPropertyName, value); }
        }

        #endregion

        #region PlotWeightA

        /// <summary>
        /// Gets or sets the plot weight A.
        /// </summary>
        public double PlotWeightA
        {
            get { return GetPropertyValue<double>(PlotWeightAPropertyName); }
            set { SetPropertyValue(PlotWeightAPropertyName, value); }
        }

        #endregion

        #region PlotWeightB

        /// <summary>
        /// Gets or sets the plot weight B.
        /// </summary>
        public double PlotWeightB
        {
            get { return GetPropertyValue<double>(PlotWeightBPropertyName); }
            set { SetPropertyValue(PlotWeightBPropertyName, value); }
        }

        #endregion

        #region PlotWeightC

        /// <summary>
        /// Gets or sets the plot weight C.
        /// </summary>
        public double PlotWeightC
        {
            get { return GetPropertyValue<double>(PlotWeightCPropertyName); }
            set { SetPropertyValue(PlotWeightCPropertyName, value); }
        }

        #endregion

        #region PlotWeightD

        /// <summary>
        /// Gets or sets the plot weight D.
        /// </summary>
        public double PlotWeightD
        {
            get { return GetPropertyValue<double>(PlotWeightDPropertyName); }
            set { SetPropertyValue(PlotWeightDPropertyName, value); }
        }

        #endregion

        #region TestWeightA

        /// <summary>
        /// Gets or sets the test weight A.
        /// </summary>
        public double TestWeightA
        {
            get { return GetPropertyValue<double>(TestWeightAPropertyName); }
            set { SetPropertyValue(TestWeightAPropertyName, value); }
        }

        #endregion

        #region TestWeightB

        /// <summary>
        /// Gets or sets the test weight B.
        /// </summary>
        public double TestWeightB
        {
            get { return GetPropertyValue<double>(TestWeightBPropertyName); }
            set { SetPropertyValue(TestWeightBPropertyName, value); }
        }

        #endregion

        #region TestWeightC

        /// <summary>
        /// Gets or sets the test weight C.
        /// </summary>
        public double TestWeightC
        {
            get { return GetPropertyValue<double>(TestWeightCPropertyName); }
            set { SetPropertyValue(TestWeightCPropertyName, value); }
        }

        #endregion

        #region TestWeightD

        /// <summary>
        /// Gets or sets the test weight D.
        /// </summary>
        public double TestWeightD
        {
            get { return GetPropertyValue<double>(TestWeightDPropertyName); }
            set { SetPropertyValue(TestWeightDPropertyName, value); }
        }

        #endregion

        #endregion

        #region Public Methods to set calibration coefficients

        /// <summary>
        /// Gets the chassis coefficients.
        /// </summary>
        /// <returns>The chassis calibration coefficients.</returns>
        public ChassisCalibrationCoefficients GetChassisCoefficients()
        {
            // This is a snapshot of the current property values. Later property changes do not
            // affect the returned object.
            return new ChassisCalibrationCoefficients
            {
                PlotWeightA = PlotWeightA,
                PlotWeightB = PlotWeightB,
                PlotWeightC = PlotWeightC,
                PlotWeightD = PlotWeightD,
                TestWeightA = TestWeightA,
                TestWeightB = TestWeightB,
                TestWeightC = TestWeightC,
                TestWeightD = TestWeightD
            };
        }

        /// <summary>
        /// Gets the module coefficients.
        /// </summary>
        /// <returns>The module calibration coefficients.</returns>
        public ModuleCalibrationCoefficients GetModuleCoefficients()
        {
            // This is likewise a snapshot of all twelve module values, taken at the moment of the
            // call.
            return new ModuleCalibrationCoefficients
            {
                AX = ModuleAX,
                CX = ModuleCX,
                BX = ModuleBX,
                DX = ModuleDX,
                AY = ModuleAY,
                BY = ModuleBY,
                CY = ModuleCY,
                DY = ModuleDY,
                AZ = ModuleAZ,
                BZ = ModuleBZ,
                CZ = ModuleCZ,
                DZ = ModuleDZ,
            };
        }

        #endregion

        #region Public Command initialization methods

        /// <summary>
        /// Initiates the reset of the chassis calibration.
        /// </summary>
        /// <param name="callback">The callback function that is invoked when the command has completed (optional).</param>
        /// <returns>The command result object that can be used to monitor the command progress and return value.</returns>
        public IDeviceCommandResult ResetChassisCalibration(DeviceCommandCallback callback = null)
        {
            // The reset targets the DSP module's grain gage system, while retrieve and store do
            // not take it.
            return _commandExecutor.ResetChassisCalibration(_dspModule.GrainGageSystem, callback);
        }

        /// <summary>
        /// Initiates the resetting of the module calibration.
        /// </summary>
        /// <param name="callback">The callback function that is invoked when the command has completed (optional).</param>
        /// <returns>The command result object that can be used to monitor the command progress and return value.</returns>
        public IDeviceCommandResult ResetModuleCalibration(DeviceCommandCallback callback = null)
        {
            return _commandExecutor.ResetModuleCalibration(_dspModule.GrainGageSystem, callback);
        }

        /// <summary>
        /// Initiates the refreshing of the chassis calibration settings.
        /// </summary>
        /// <param name="callback">The callback function that is invoked when the command has completed (optional).</param>
        /// <returns>The command result object that can be used to monitor the command progress and return value.</returns>
        public IDeviceCommandResult RetrieveChassisCalibration(DeviceCommandCallback callback = null)
        {
            return _commandExecutor.RetrieveChassisCalibration(callback);
        }

        /// <summary>
        /// Initiates the refreshing of the module calibration
        /// </summary>
        /// <param name="callback">The callback function that is invoked when the command has completed (optional).</param>
        /// <returns>The command result object that can be used to monitor the command progress and return value.</returns>
        public IDeviceCommandResult RetrieveModuleCalibration(DeviceCommandCallback callback = null)
        {
            return _commandExecutor.RetrieveModuleCalibration(callback);
        }

        /// <summary>
        /// Initiates the saving of chassis calibrationsettings.
        /// </summary>
        /// <param name="callback">The callback function that is invoked when the command has completed (optional).</param>
        /// <returns>The command result object that can be used to monitor the command progress and return value.</returns>
        public IDeviceCommandResult StoreChassisCalibration(DeviceCommandCallback callback = null)
        {
            // The store sends whatever values the properties hold at call time, including unsaved
            // local edits.
            return _commandExecutor.StoreSettings(GetChassisCoefficients(), callback);
        }

        /// <summary>
        /// Initiates the saving of module calibrationsettings.
        /// </summary>
        /// <param name="callback">The callback function that is invoked when the command has completed (optional).</param>
        /// <returns>The command result object that can be used to monitor the command progress and return value.</returns>
        public IDeviceCommandResult StoreModuleCalibration(DeviceCommandCallback callback = null)
        {
            return _commandExecutor.StoreSettings(GetModuleCoefficients(), callback);
        }

        #endregion

        #region Device Property Registration

        #region Module Calibration

        /// <summary>
        /// Registers the module calibration properties.
        /// </summary>
        private void RegisterModuleCalibrationProperties()
        {
            // The range is float's minimum and maximum, widened to double and rounded to 4 places.
            // Coefficients must therefore fit in a single-precision value, and they are validated
            // to 4 decimals.
            DevicePropertyValueValidator validator = new DecimalPropertyValueValidator(Math.Round((double)float.MinValue, 4),
                Math.Round((double)float.MaxValue, 4), 4);

            // Coefficients are formatted with 4 decimals. Only the D coefficients use formatterD,
            // which has a different second argument, so DX, DY and DZ display differently from A,
            // B and C.
            DecimalValueFormatter formatter = new DecimalValueFormatter(4, 4);
            DecimalValueFormatter formatterD = new DecimalValueFormatter(4, 1);

            // Each property's refresh action re-reads the whole module calibration with no
            // callback. Refreshing any one axis therefore refreshes all twelve.
            Func<IDeviceCommandResult> retrieveAction = () => RetrieveModuleCalibration(null);

            //Info Module Calibration Properties
            RegisterProperty(ModuleAXPropertyName, new DevicePropertyMetadata("AX"), new DevicePropertyValueMetadata(validator, formatter, retrieveAction)).AsInfo(InfoGrouping);
            RegisterProperty(ModuleBXPropertyName, new DevicePropertyMetadata("BX"), new DevicePropertyValueMetadata(validator, formatter, retrieveAction)).AsInfo(InfoGrouping);
            RegisterProperty(ModuleCXPropertyName, new DevicePropertyMetadata("CX"), new DevicePropertyValueMetadata(validator, formatter, retrieveAction)).AsInfo(InfoGrouping);
            RegisterProperty(ModuleDXPropertyName, new DevicePropertyMetadata("DX"), new DevicePropertyValueMetadata(validator, formatterD, retrieveAction)).AsInfo(InfoGrouping);

            // The Y and Z coefficients are not added to the info grouping. Only the X row and the
            // status appear as info, while all twelve become settings in
            // RegisterPropertiesAsSettings.
            RegisterProperty(ModuleAYPropertyName, new DevicePropertyMetadata("AY"), new DevicePropertyValueMetadata(validator, formatter, retrieveAction));
            RegisterProperty(ModuleBYPropertyName, new DevicePropertyMetadata("BY"), new DevicePropertyValueMetadata(validator, formatter, retrieveAction));
            RegisterProperty(ModuleCYPropertyName, new DevicePropertyMetadata("CY"), new DevicePropertyValueMetadata(validator, formatter, retrieveAction));
            RegisterProperty(ModuleDYPropertyName, new DevicePropertyMetadata("DY"), new DevicePropertyValueMetadata(validator, formatterD, retrieveAction));

            RegisterProperty(ModuleAZPropertyName, new DevicePropertyMetadata("AZ"), new DevicePropertyValueMetadata(validator, formatter, retrieveAction));
            RegisterProperty(ModuleBZPropertyName, new DevicePropertyMetadata("BZ"), new DevicePropertyValueMetadata(validator, formatter, retrieveAction));
            RegisterProperty(ModuleCZPropertyName, new DevicePropertyMetadata("CZ"), new DevicePropertyValueMetadata(validator, formatter, retrieveAction));
            RegisterProperty(ModuleDZPropertyName, new DevicePropertyMetadata("DZ"), new DevicePropertyValueMetadata(validator, formatterD, retrieveAction));

            // MCalibrationStatus is registered last among the module properties, after ModuleDX
            // and ModuleAX, for the same ordering reason as the chassis statuses.
            RegisterProperty(() => MCalibrationStatus,
                new DevicePropertyMetadata("M Calibration Status"),
                new DevicePropertyValueMetadata()).AsInfo(InfoGrouping);
        }

        /// <summary>
        /// Registers the device properties as settings for the grouping.
        /// </summary>
        public void RegisterPropertiesAsSettings()
        {
            // Both groupings share the category key "AlignmentCalibration", so module and chassis
            // settings appear under one Alignment category as separate groups.
            DevicePropertyGrouping moduleGrouping = new DevicePropertyGrouping("AlignmentCalibration", "ModuleAlignmentCalibration")
            {
                CategoryDisplayName = "Alignment",
                GroupDisplayName = "Module"
            };

            //Module Calibration Settings
            GetProperty(ModuleAXPropertyName).AsSetting(moduleGrouping);
            GetProperty(ModuleBXPropertyName).AsSetting(moduleGrouping);
            GetProperty(ModuleCXPropertyName).AsSetting(moduleGrouping);
            GetProperty(ModuleDXPropertyName).AsSetting(moduleGrouping);

            GetProperty(ModuleAYPropertyName).AsSetting(moduleGrouping);
            GetProperty(ModuleBYPropertyName).AsSetting(moduleGrouping);
            GetProperty(ModuleCYPropertyName).AsSetting(moduleGrouping);
            GetProperty(ModuleDYPropertyName).AsSetting(moduleGrouping);

            GetProperty(ModuleAZPropertyName).AsSetting(moduleGrouping);
            GetProperty(ModuleBZPropertyName).AsSetting(moduleGrouping);
            GetProperty(ModuleCZPropertyName).AsSetting(moduleGrouping);
            GetProperty(ModuleDZPropertyName).AsSetting(moduleGrouping);

            DevicePropertyGrouping chassisGrouping = new DevicePropertyGrouping("AlignmentCalibration", "ChassisAlignmentCalibration")
            {
                CategoryDisplayName = "Alignment",
                GroupDisplayName = "Chassis"
            };

            //Chassis Calibration Settings
            GetProperty(PlotWeightAPropertyName).AsSetting(chassisGrouping);
            GetProperty(PlotWeightBPropertyName).AsSetting(chassisGrouping);
            GetProperty(PlotWeightCPropertyName).AsSetting(chassisGrouping);
            GetProperty(PlotWeightDPropertyName).AsSetting(chassisGrouping);

            GetProperty(TestWeightAPropertyName).AsSetting(chassisGrouping);
            GetProperty(TestWeightBPropertyName).AsSetting(chassisGrouping);
            GetProperty(TestWeightCPropertyName).AsSetting(chassisGrouping);
            GetProperty(TestWeightDPropertyName).AsSetting(chassisGrouping);

        }

        /// <summary>
        /// Gets the properties grouping.
        /// </summary>
        /// <value>The properties grouping.</value>
        protected DevicePropertyGrouping InfoGrouping
        {
            // The info grouping is created once on first use and then reused. Every AsInfo call
            // therefore attaches to the same grouping instance, keyed by this module's name.
            get { return _infoGrouping ?? (_infoGrouping = new DevicePropertyGrouping(HM800Module.InfoKey, ModuleName) { CategoryDisplayName = Resource.Info }); }
        }

        /// <summary>
        /// Overridable method to allow derived classes to trap when a device property has changed
        /// </summary>
        /// <param name="e">The <see cref="DevicePropertyChangedEventArgs" /> instance containing the event data.</param>
        protected override void RaiseDevicePropertyChanged(DevicePropertyChangedEventArgs e)
        {
            // The base notification runs first, so listeners see the coefficient change before the
            // derived status property changes as a result of it.
            base.RaiseDevicePropertyChanged(e);

            // Status updates are keyed off the D coefficient first. When D changes, the status is
            // recomputed from D alone: a magnitude below DspTiltSettings.CoefficientDEpsilon marks
            // the calibration Invalid, anything else marks it Calibrated. Returning here means a D
            // change never also runs the A check below.
            if (e.Property.Name.Equals(TestWeightDPropertyName))
            {
                // Test calibration status depends only on the magnitude of TestWeightD when D
                // changes.
                TCalibrationStatus = Math.Abs(TestWeightD) < DspTiltSettings.CoefficientDEpsilon ? CalibrationStatus.Invalid : CalibrationStatus.Calibrated;
                return;
            }

            if (e.Property.Name.Equals(PlotWeightDPropertyName))
            {
                // Plot calibration status depends only on the magnitude of PlotWeightD when D
                // changes.
                PCalibrationStatus = Math.Abs(PlotWeightD) < DspTiltSettings.CoefficientDEpsilon ? CalibrationStatus.Invalid : CalibrationStatus.Calibrated;
                return;
            }

            if (e.Property.Name.Equals(ModuleDXPropertyName))
            {
                // Module calibration status depends only on the magnitude of ModuleDX when DX
                // changes.
                MCalibrationStatus = Math.Abs(ModuleDX) < DspTiltSettings.CoefficientDEpsilon ? CalibrationStatus.Invalid : CalibrationStatus.Calibrated;
                return;
            }

            // The A check only sets Uncalibrated. It needs three things at once: A changed, D is
            // zero or negative, and A lies within CoefficientAbcEpsilon of 1. For example, A = 1.0
            // with D = 0 gives Uncalibrated. A = 1.0 with D = 2.5 leaves the status as the last D
            // change set it. An A change that fails any of these conditions leaves the status
            // untouched.
            if (e.Property.Name.Equals(TestWeightAPropertyName)
                && TestWeightD <= 0
                && Math.Abs(TestWeightA - 1) < DspTiltSettings.CoefficientAbcEpsilon)
            {
                TCalibrationStatus = CalibrationStatus.Uncalibrated;
                return;
            }

            if (e.Property.Name.Equals(PlotWeightAPropertyName)
                && PlotWeightD <= 0
                && Math.Abs(PlotWeightA - 1) < DspTiltSettings.CoefficientAbcEpsilon)
            {
                PCalibrationStatus = CalibrationStatus.Uncalibrated;
                return;
            }

            // Module status follows the same rule, with DX as the D coefficient and AX as the A
            // coefficient. The other module axes, Y and Z, never affect MCalibrationStatus.
            if (e.Property.Name.Equals(ModuleAXPropertyName)
                && ModuleDX <= 0
                && Math.Abs(ModuleAX - 1) < DspTiltSettings.CoefficientAbcEpsilon)
            {
                MCalibrationStatus = CalibrationStatus.Uncalibrated;
            }
        }

        #endregion

        #region Chassis Calibration

        /// <summary>
        /// Registers the chassis calibration properties.
        /// </summary>
        private void RegisterChassisCalibrationProperties()
        {
            DevicePropertyValueValidator validator = new DecimalPropertyValueValidator(Math.Round((double)float.MinValue, 4),
                Math.Round((double)float.MaxValue, 4), 4);

            DecimalValueFormatter formatter = new DecimalValueFormatter(4, 4);
            // formatter2 is used only for PD and TD, mirroring formatterD on the module side.
            DecimalValueFormatter formatter2 = new DecimalValueFormatter(4, 2);
            // Any chassis property refresh re-reads all eight plot and test weights.
            Func<IDeviceCommandResult> retrieveAction = () => RetrieveChassisCalibration(null);

            //Plot calibration properties
            RegisterProperty(PlotWeightAPropertyName, new DevicePropertyMetadata("PA"), new DevicePropertyValueMetadata(validator, formatter, retrieveAction)).AsInfo(InfoGrouping);
            RegisterProperty(PlotWeightBPropertyName, new DevicePropertyMetadata("PB"), new DevicePropertyValueMetadata(validator, formatter, retrieveAction)).AsInfo(InfoGrouping);
            RegisterProperty(PlotWeightCPropertyName, new DevicePropertyMetadata("PC"), new DevicePropertyValueMetadata(validator, formatter, retrieveAction)).AsInfo(InfoGrouping);
            RegisterProperty(PlotWeightDPropertyName, new DevicePropertyMetadata("PD"), new DevicePropertyValueMetadata(validator, formatter2, retrieveAction)).AsInfo(InfoGrouping);
            //Plot calibration status, this property must be initialize after PlotDPropertyName to get correct result
            RegisterProperty(() => PCalibrationStatus,
                new DevicePropertyMetadata("P Calibration Status"),
                new DevicePropertyValueMetadata()).AsInfo(InfoGrouping);

            //Test calibration properties
            RegisterProperty(TestWeightAPropertyName, new DevicePropertyMetadata("TA"), new DevicePropertyValueMetadata(validator, formatter, retrieveAction)).AsInfo(InfoGrouping);
            RegisterProperty(TestWeightBPropertyName, new DevicePropertyMetadata("TB"), new DevicePropertyValueMetadata(validator, formatter, retrieveAction)).AsInfo(InfoGrouping);
            RegisterProperty(TestWeightCPropertyName, new DevicePropertyMetadata("TC"), new DevicePropertyValueMetadata(validator, formatter, retrieveAction)).AsInfo(InfoGrouping);
            RegisterProperty(TestWeightDPropertyName, new DevicePropertyMetadata("TD"), new DevicePropertyValueMetadata(validator, formatter2, retrieveAction)).AsInfo(InfoGrouping);
            //Test calibration status, this property must be initialize after TestWeightDPropertyName to get correct result
            RegisterProperty(() => TCalibrationStatus,
                new DevicePropertyMetadata("T Calibration Status"),
                new DevicePropertyValueMetadata()).AsInfo(InfoGrouping);
        }

        /// <summary>
        /// PlotCalibrationStatus
        /// </summary>
        public CalibrationStatus PCalibrationStatus
        {
            get { return GetPropertyValue(() => PCalibrationStatus); }
            set { SetPropertyValue(() => PCalibrationStatus, value); }
        }

        /// <summary>
        /// TestCalibrationStatus
        /// </summary>
        public CalibrationStatus TCalibrationStatus
        {
            get { return GetPropertyValue(() => TCalibrationStatus); }
            set { SetPropertyValue(() => TCalibrationStatus, value); }
        }

        /// <summary>
        /// Module Calibration status
        /// </summary>
        public CalibrationStatus MCalibrationStatus
        {
            get { return GetPropertyValue(() => MCalibrationStatus); }
            set { SetPropertyValue(() => MCalibrationStatus, value); }
        }

        #endregion

        #endregion

        #region Alignment Calibration Resetting

        /// <summary>
        /// This is called when retrieved chassis settings fail integrity. It resets them, then
        /// retries the retrieve exactly once. It returns the failure instead of throwing, and
        /// returns null on success.
        /// </summary>
        internal Exception ResetAndRetryRetrievingChassisCalibrations()
        {
            Logger.Error(Resource.AnalogErrorInvalidSettingsNeedResetting);
            var resetResult = ResetChassisCalibration(null);
            // The wait handle is disposed after the wait. CompletedSuccessfully is read
            // afterwards, so it must not depend on the handle.
            using (resetResult.CommandWaitHandle)
            {
                // WaitOne with no timeout blocks until the reset completes. The false branch is
                // only reached if the handle reports no signal.
                if (!resetResult.CommandWaitHandle.WaitOne())
                {
                    DeviceCommandException exception =
                        new DeviceCommandException(Resource.AnalogErrorSettingsIntegrityFailedResetFailed);
                    Logger.Error(exception.Message);
                    return exception;
                }
            }

            // Completing the wait is not enough. A reset the device rejected is reported the same
            // way as a timeout.
            if (!resetResult.CompletedSuccessfully)
            {
                DeviceCommandException exception =
                    new DeviceCommandException(Resource.AnalogErrorSettingsIntegrityFailedResetFailed);
                Logger.Error(exception.Message);
                return exception;
            }

            //If this call fails again, we are probably in a saturation state and the settings may be corrupted. We do not want to try forever so will stop here. Should have reset at this point
            CommandExecutionState command = _commandExecutor.RetrieveChassisCalibration();
            if (command.Exception != null)
            {
                Logger.Error(command.Exception.Message);
                return command.Exception;
            }
            return null;
        }

        /// <summary>
        /// This is the module counterpart of the chassis reset-and-retry method, with the same
        /// single retry and the same return convention.
        /// </summary>
        internal Exception ResetAndRetryRetrievingModuleCalibrations()
        {
            Logger.Error(Resource.AnalogErrorInvalidSettingsNeedResetting);
            var resetResult = ResetModuleCalibration(null);
            // The handle is disposed before CompletedSuccessfully is read, as in the chassis path.
            using (resetResult.CommandWaitHandle)
            {
                if (!resetResult.CommandWaitHandle.WaitOne())
                {
                    DeviceCommandException exception =
                        new DeviceCommandException(Resource.AnalogErrorSettingsIntegrityFailedResetFailed);
                    Logger.Error(exception.Message);
                    return exception;
                }
            }

            if (!resetResult.CompletedSuccessfully)
            {
                DeviceCommandException exception =
                    new DeviceCommandException(Resource.AnalogErrorSettingsIntegrityFailedResetFailed);
                Logger.Error(exception.Message);
                return exception;
            }

            //If this call fails again, we are probably in a saturation state and the settings may be corrupted. We do not want to try forever so will stop here. Should have reset at this point
            CommandExecutionState command = _commandExecutor.RetrieveModuleCalibration();
            if (command.Exception != null)
            {
                Logger.Error(command.Exception.Message);
                return command.Exception;
            }
            return null;
        }

        #endregion

        #region Settings refresh and save

        public override void RefreshSettings()
        {
            // Chassis values are waited for before module values are requested. Each wait is
            // bounded by SettingsRefreshTimeout.
            CommandHandler.WaitOnResult(RetrieveChassisCalibration(null), false, SettingsRefreshTimeout);
            CommandHandler.WaitOnResult(RetrieveModuleCalibration(null), false, SettingsRefreshTimeout);
        }

        public override void SaveSettings()
        {
            // Without a DSP connection, the save is skipped silently and nothing is queued.
            if (!_dspModule.ConnectionAvailable)
            {
                return;
            }
            // Chassis values are queued before module values. The callback parameter is ignored,
            // and each store is started with no callback.
            HM800Module.SaveSetting(callback => StoreChassisCalibration(null));
            HM800Module.SaveSetting(callback => StoreModuleCalibration(null));
        }

        #endregion

        public override IDescriptionProvider DescriptionProvider
        {
            get { return null; }
        }

        /// <summary>
        /// Enablement always follows the DSP module, so this module cannot be enabled on its own.
        /// </summary>
        public override bool IsEnabled
        {
            get { return _dspModule.IsEnabled; }
        }

        public override string DisplayName
        {
            get { return ModuleName; }
        }

        /// <summary>
        /// The module name also keys the info grouping, so renaming it changes that grouping's key.
        /// </summary>
        public override string ModuleName
        {
            get { return "DSP Alignment"; }
        }
    }
}
