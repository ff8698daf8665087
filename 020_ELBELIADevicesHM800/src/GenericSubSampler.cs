/*
 * Drives a sub-sampler device that weighs at two points: a hopper read through the analog module's
 * weight property, and a sub-sample read through the DSP module's test-weight channel. When the
 * base class runs its extra-property registration hook, SetupDevice regroups, renames and drops
 * inherited module properties, then registers hopper, sub-sample and combined-weight data sources
 * in that order. Module readings reach these data sources through ValueReceived handlers: hopper
 * and sub-sample values are copied across, and the combined weight is recomputed as a sum on each
 * reading. The class also limits collection to the hopper-and-sub-sampler mode, turns slope and
 * motion compensation off before settings are saved, and reroutes DSP test-weight tare warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JS.Common.Units;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.Scripting;
using ELBELIA.Devices.Firmware;

namespace ELBELIA.Devices.HM800
{
    public class GenericSubSampler : H2LegacyDevice
    {
        #region Properties

        /// <summary>
        /// Names under which this class registers its own properties; the typed accessors further
        /// down read and write values by these names.
        /// </summary>
        public const string CombinedWeightPropertyName = "CombinedWeight";
        public const string WeightAutoTareEnabledPropertyName = "WeightAutoTareEnabled";
        public const string HopperWeightPropertyName = "HopperWeight";
        public const string SubSampleWeightPropertyName = "SubSampleWeight";

        #endregion

        #region Constants

        /// <summary>
        /// Returned by Name and used to label the default script runner built by the logger-only
        /// constructor.
        /// </summary>
        private const String DeviceName = "Generic Sub-Sampler";
        private const Int32 ObserversCount = 1;

        #endregion

        #region Fields

        /// <summary>
        /// Applied to the firmware installer in SetupDevice, so firmware older than 4.76 fails the
        /// version requirement for this device.
        /// </summary>
        private readonly FirmwareVersionRequirement _minimumFirmwareVersion =
            FirmwareVersionRequirement.ForMinimumVersion(new FirmwareVersion(new Version(4, 76)));

        /// <summary>
        /// These three data sources are null until SetupDevice has run; OverrideProperties creates
        /// the hopper and sub-sample ones and RegisterProperties creates the combined one.
        /// </summary>
        private DeviceProperty _combinedWeightDataSource;
        private DeviceProperty _hopperWeightDataSource;
        private DeviceProperty _subWeightDataSource;
        private DeviceProperty _hopperWeightDiagnostic;

        /// <summary>
        /// Filled from the executing assembly's informational version attribute in SetupDevice, so
        /// Version returns null before then.
        /// </summary>
        private String _version;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the default collaborators: a script runner labelled with DeviceName, and a CAN
        /// module builder whose CAN communication shares the same logger.
        /// </summary>
        public GenericSubSampler(IDeviceLogger logger)
            : this(new DeviceScriptRunner(DeviceName),
                   new CanH2ModuleBuilder(new CanCommunication(logger), logger),
                   logger)
        {

        }

        /// <summary>
        /// Hands the collaborators straight to the base device; the device-specific setup happens
        /// later, in RegisterAdditionalH2Properties.
        /// </summary>
        public GenericSubSampler(DeviceScriptRunner scriptRunner, HM800ModuleBuilder moduleBuilder, IDeviceLogger logger)
            : base(scriptRunner, moduleBuilder, logger)
        {

        }

        #endregion

        #region Event Handlers

        #endregion

        #region Protected Methods

        /// <summary>
        /// SetupDevice runs before the base registration, so the regrouped module properties and
        /// the new data sources are already in place when the base class registers its own
        /// properties.
        /// </summary>
        protected override void RegisterAdditionalH2Properties()
        {
            SetupDevice();

            base.RegisterAdditionalH2Properties();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns a new list each time, so removing the DSP installer never changes the list held
        /// by the base class.
        /// </summary>
        public override IList<IFirmwareInstaller> FirmwareInstallers
        {
            get
            {
                var result = new List<IFirmwareInstaller>(base.FirmwareInstallers);

                // For now we will ignore the DSP firmware installer
                result.Remove(DspFirmwareInstaller);

                return result;
            }
        }

        /// <summary>
        /// DSP weight streaming during collection is switched off before the base class starts
        /// collecting, so it does not take effect after collection has begun.
        /// </summary>
        protected override void StartCollection(CollectionMode collectionMode)
        {
            DspModule.CollectionWeightStreamingRate = DspStreamingRate.Off;
            base.StartCollection(collectionMode);
        }

        public override String Name
        {
            get { return DeviceName; }
        }

        public override Boolean RepetitiveWeightSupported
        {
            get { return true; }
        }

        /// <summary>
        /// No single test-weight data source is offered; the sub-sample weight is exposed through
        /// SubSampleWeightDataSource, and the combined total through WeightDataSource.
        /// </summary>
        public sealed override IDataSourceProperty TestWeightDataSource
        {
            get { return null; }
        }

        public override TestWeightType TestWeightType
        {
            get { return TestWeightType.HopperAndSubSampler; }
        }

        /// <summary>
        /// ObserversCount is fixed at one for this device.
        /// </summary>
        public override Int32 TotalObservers
        {
            get { return ObserversCount; }
        }

        public override String Version
        {
            get { return _version; }
        }

        /// <summary>
        /// Collection reports the combined hopper plus sub-sample weight as the device weight, not
        /// either part alone.
        /// </summary>
        public sealed override IDataSourceProperty WeightDataSource
        {
            get { return _combinedWeightDataSource; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// These accessors read the current value by property name; each name is registered in
        /// OverrideProperties or RegisterProperties, so they should be read only after SetupDevice
        /// has run.
        /// </summary>
        public double CombinedWeight
        {
            get { return GetPropertyValue<double>(CombinedWeightPropertyName); }
        }

        public double HopperWeight
        {
            get { return GetPropertyValue<double>(HopperWeightPropertyName); }
        }

        public IDeviceProperty HopperWeightDataSource
        {
            get { return _hopperWeightDataSource; }
        }

        public double SubSampleWeight
        {
            get { return GetPropertyValue<double>(SubSampleWeightPropertyName); }
        }

        public IDeviceProperty SubSampleWeightDataSource
        {
            get { return _subWeightDataSource; }
        }

        /// <summary>
        /// Backed by the boolean setting registered in RegisterProperties under the weight sensor
        /// settings group.
        /// </summary>
        public bool WeightAutoTareEnabled
        {
            get { return GetPropertyValue<bool>(WeightAutoTareEnabledPropertyName); }
            set { SetPropertyValue(WeightAutoTareEnabledPropertyName, value); }
        }

        /// <summary>
        /// Every mode except HopperAndSubSampler is refused.
        /// </summary>
        public override Boolean CanCollectInMode(CollectionMode collectionMode)
        {
            return collectionMode == CollectionMode.HopperAndSubSampler;
        }

        /// <summary>
        /// Both slope and motion compensation flags are set to false before the base save runs, so
        /// whatever the base saves carries them disabled for both the hopper and the sub-sample.
        /// </summary>
        public override void SaveSettings()
        {
            AnalogModule.SlopeAndMotionCompensationEnabled = false;
            DspModule.TestWeightSlopeAndMotionCompensationEnabled = false;

            base.SaveSettings();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Left as a no-op: the property changes for this device are made in OverrideProperties,
        /// which SetupDevice calls.
        /// </summary>
        protected override void OverrideH2Properties()
        {

        }

        #endregion
        #region Protected and Internal Methods

        /// <summary>
        /// Tare warnings raised for any other property are passed to the base unchanged; only the
        /// tare value and owner are carried over into the replacement arguments.
        /// </summary>
        protected internal override void RaiseTareWarning(TareWarningEventArgs tareWarningEventArgs)
        {
            //  this significantly overly complicated operation is required because Tare 
            //  Control grabs the test weight threshold from the DSP module test weight.
            if (tareWarningEventArgs.DeviceProperty.Name == "DSPTestWeight")
                tareWarningEventArgs = new TareWarningEventArgs
                (
                    tareValue: tareWarningEventArgs.TareValue,
                    deviceProperty: DspModule.GetProperty(DspModule.TestWeightWeightPropertyName),
                    propertyOwner: tareWarningEventArgs.PropertyOwner
                );

            base.RaiseTareWarning(tareWarningEventArgs);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Reshapes the inherited DSP and analog module properties for a two-scale device. DSP
        /// test-weight properties become the sub-sample section, analog weight properties become
        /// the hopper section, and unused level, test-weight and compensation properties are
        /// unregistered.
        /// </summary>
        private void OverrideProperties()
        {
            // DSPTestWeight is kept but renamed to the sub-sample weight and given weight units;
            // it is removed as a diagnostic and a data source, and the dependencies it had are
            // moved to the new sub-sample data source below.
            var dspTestWeight = DspModule.GetProperty("DSPTestWeight");

            DspModule.OverrideMetadata(
                "DSPTestWeight",
                new DevicePropertyMetadata(
                    displayName: Resource.SubSampler_SubSampleWeight));

            DspModule.OverrideMetadata(
                "DSPTestWeight",
                new DevicePropertyValueMetadata(
                    GrainGageDataUnits.WeightDataSourceValidator,
                    GrainGageDataUnits.WeightDataSourceFormatter,
                    GrainGageDataUnits.WeightDataSourceUnits));

            DspModule.UnregisterDiagnostic(dspTestWeight,
                ReservedPropertyGroupings.TestWeightGroupings);
            DspModule.UnregisterDataSource(dspTestWeight);

            // The DSP test-weight weight is moved from the test-weight diagnostics to the weight
            // diagnostics. Its readings drive both the sub-sample data source and the combined
            // weight.
            var testWeightWeight = DspModule.GetProperty(DspModule.TestWeightWeightPropertyName);
            DspModule.UnregisterDataSource(testWeightWeight);
            DspModule.UnregisterDiagnostic(testWeightWeight, ReservedPropertyGroupings.TestWeightGroupings);
            dspTestWeight.UnregisterDependency(DspModule.TestWeightWeightPropertyName);
            testWeightWeight.AsDiagnostic(ReservedPropertyGroupings.WeightGroupings);
            testWeightWeight.ValueReceived += WhenSubWeightChanges;
            testWeightWeight.ValueReceived += WhenCombinedWeightValueChanges;

            // The sub-sample data source uses the same validator, formatter and units as the other
            // weight data sources, so all three weights display alike.
            _subWeightDataSource = RegisterProperty<double>(SubSampleWeightPropertyName,
                new DevicePropertyMetadata(displayName: Resource.SubSampler_SubSampleWeight),
                new DevicePropertyValueMetadata(
                    GrainGageDataUnits.WeightDataSourceValidator,
                    GrainGageDataUnits.WeightDataSourceFormatter,
                    GrainGageDataUnits.WeightDataSourceUnits))
                .AsDataSource();

            // Also subscribed so a value arriving on the sub-sample data source triggers a
            // recomputation of the combined total.
            _subWeightDataSource.ValueReceived += WhenCombinedWeightValueChanges;

            // The uncompensated test weight is dropped from the diagnostics and detached from
            // DSPTestWeight without being re-attached anywhere.
            var dspTestWeightUncompensatedWeight = DspModule.GetProperty(DspModule.TestWeightUncompensatedWeightPropertyName);
            DspModule.UnregisterDiagnostic(dspTestWeightUncompensatedWeight, ReservedPropertyGroupings.TestWeightGroupings);
            dspTestWeight.UnregisterDependency(DspModule.TestWeightUncompensatedWeightPropertyName);

            // Each sensor reading in this run follows the same steps: leave the test-weight
            // diagnostics, take a sub-sample display name, detach from DSPTestWeight, then depend
            // on the sub-sample data source and join the weight diagnostics.
            var testWeightLoadCellVoltage = DspModule.GetProperty(DspModule.TestWeightLoadCellVoltagePropertyName);
            DspModule.UnregisterDiagnostic(testWeightLoadCellVoltage, ReservedPropertyGroupings.TestWeightGroupings);
            DspModule.OverrideMetadata(
                DspModule.TestWeightLoadCellVoltagePropertyName,
                new DevicePropertyMetadata(displayName: Resource.SubSampler_SubSampleLoadCellVoltage));
            dspTestWeight.UnregisterDependency(DspModule.TestWeightLoadCellVoltagePropertyName);
            testWeightLoadCellVoltage.AsDependency(_subWeightDataSource).AsDiagnostic(ReservedPropertyGroupings.WeightGroupings);

            var testWeightLoadCellTareVoltage = DspModule.GetProperty(
                DspModule.TestWeightLoadCellTareVoltagePropertyName);
            DspModule.UnregisterDiagnostic(testWeightLoadCellTareVoltage, ReservedPropertyGroupings.TestWeightGroupings);
            DspModule.OverrideMetadata(
                DspModule.TestWeightLoadCellTareVoltagePropertyName,
                new DevicePropertyMetadata(
                    displayName: Resource.SubSampler_SubSampleLoadCellTareVoltage, isReadOnly: true));
            dspTestWeight.UnregisterDependency(DspModule.TestWeightLoadCellTareVoltagePropertyName);
            testWeightLoadCellTareVoltage.AsDependency(_subWeightDataSource).AsDiagnostic(ReservedPropertyGroupings.WeightGroupings);

            var testWeightBoardTemperature = DspModule.GetProperty(DspModule.TestWeightBoardTemperaturePropertyName);
            DspModule.UnregisterDiagnostic(testWeightBoardTemperature, ReservedPropertyGroupings.TestWeightGroupings);
            DspModule.OverrideMetadata(
                DspModule.TestWeightBoardTemperaturePropertyName,
                new DevicePropertyMetadata(
                    displayName: Resource.SubSampler_SubSampleBoardTemperature, isReadOnly: true));
            dspTestWeight.UnregisterDependency(DspModule.TestWeightBoardTemperaturePropertyName);
            testWeightBoardTemperature.AsDependency(_subWeightDataSource).AsDiagnostic(ReservedPropertyGroupings.WeightGroupings);

            var testWeightSystemVoltage = DspModule.GetProperty(DspModule.TestWeightSystemVoltagePropertyName);
            DspModule.UnregisterDiagnostic(testWeightSystemVoltage, ReservedPropertyGroupings.TestWeightGroupings);
            DspModule.OverrideMetadata(
                DspModule.TestWeightSystemVoltagePropertyName,
                new DevicePropertyMetadata(
                    displayName: Resource.SubSampler_SubSampleSystemVoltage, isReadOnly: true));
            dspTestWeight.UnregisterDependency(DspModule.TestWeightSystemVoltagePropertyName);
            testWeightSystemVoltage.AsDependency(_subWeightDataSource).AsDiagnostic(ReservedPropertyGroupings.WeightGroupings);

            var testWeightFiveVoltSupplyVoltage = DspModule.GetProperty(
                DspModule.TestWeightFiveVoltSupplyVoltagePropertyName);
            DspModule.UnregisterDiagnostic(testWeightFiveVoltSupplyVoltage, ReservedPropertyGroupings.TestWeightGroupings);
            DspModule.OverrideMetadata(
                DspModule.TestWeightFiveVoltSupplyVoltagePropertyName,
                new DevicePropertyMetadata(
                    displayName: Resource.SubSampler_SubSample5VoltSupply, isReadOnly: true));
            dspTestWeight.UnregisterDependency(DspModule.TestWeightFiveVoltSupplyVoltagePropertyName);
            testWeightFiveVoltSupplyVoltage.AsDependency(_subWeightDataSource)
                                           .AsDiagnostic(ReservedPropertyGroupings.WeightGroupings);

            // From here to the load cell coefficient, the slope and motion voltage, Q and
            // accelerometer temperature readings are only removed; none is re-attached to the
            // sub-sample data source.
            var sampleWeightTestWeightSlopeAndMotionVoltage = DspModule.GetProperty(
                "TestWeightlopeAndMotionVoltage");
            DspModule.UnregisterDiagnostic(sampleWeightTestWeightSlopeAndMotionVoltage,
                ReservedPropertyGroupings.TestWeightGroupings);
            dspTestWeight.UnregisterDependency("TestWeightlopeAndMotionVoltage");

            var testWeightQ = DspModule.GetProperty(DspModule.TestWeightQPropertyName);
            DspModule.UnregisterDiagnostic(testWeightQ, ReservedPropertyGroupings.TestWeightGroupings);
            dspTestWeight.UnregisterDependency(DspModule.TestWeightQPropertyName);

            var sampleWeightTestWeightAccelerometerTemperature = DspModule.GetProperty(DspModule.TestWeightAccelerometerTemperaturePropertyName);
            DspModule.UnregisterDiagnostic(sampleWeightTestWeightAccelerometerTemperature,
                ReservedPropertyGroupings.TestWeightGroupings);
            dspTestWeight.UnregisterDependency(DspModule.TestWeightAccelerometerTemperaturePropertyName);

            // The load cell coefficient moves from the test-weight sensor settings to the weight
            // sensor settings under a sub-sample name.
            var testWeightLoadCellCoefficient = DspModule.GetProperty(DspModule.TestWeightLoadCellCoefficientPropertyName);
            DspModule.UnregisterSetting(testWeightLoadCellCoefficient, ReservedPropertyGroupings.TestWeightSensorGrouping);
            DspModule.OverrideMetadata(
                DspModule.TestWeightLoadCellCoefficientPropertyName,
                new DevicePropertyMetadata(displayName: Resource.SubSampler_SubSampleLoadCellCoefficient));
            testWeightLoadCellCoefficient.AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);

            // The tare warning setting is taken out of the test-weight sensor settings here and
            // put back under the weight sensor settings once its metadata is replaced.
            var subWeightTareWarning = DspModule.GetProperty(
                DspModule.TestWeightTareWarningPropertyName);
            DspModule.UnregisterSetting(subWeightTareWarning, ReservedPropertyGroupings.TestWeightSensorGrouping);

            // overriding here due to the way the Test Weight TareWarning is unregistered and re-registered by the Tare Control Class
            DspModule.OverrideMetadata(
                DspModule.TestWeightTareWarningPropertyName,
                new DevicePropertyValueMetadata(
                    new DecimalPropertyValueValidator(120d, 5000d, 3),
                    new DecimalValueFormatter(6, 3),
                    refresh: () => DspModule.RetrieveTestWeightSettings(null),
                    units: new DevicePropertyUnits(
                        Unit.Grams,
                        Unit.Kilograms,
                        Unit.Pounds)));

            // Display metadata and value metadata are separate overrides, so this second call on
            // the same name adds the display name and leaves the validator and units above in
            // place.
            DspModule.OverrideMetadata(
                DspModule.TestWeightTareWarningPropertyName,
                new DevicePropertyMetadata(displayName: Resource.SubSampler_SubSampleWeightTareWarning));
            subWeightTareWarning.AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);

            // The cup volume setting and the slope and motion compensation flag are removed from
            // the visible groups; SaveSettings still writes the flag as false.
            DspModule.UnregisterSetting(DspModule.GetProperty(DspModule.TestWeightCupVolumePropertyName),
                ReservedPropertyGroupings.TestWeightSensorGrouping);
            var testWeightSlopeCompensationEnabled = DspModule.GetProperty(
                DspModule.TestWeightSlopeAndMotionCompensationEnabledPropertyName);
            DspModule.UnregisterSetting(testWeightSlopeCompensationEnabled,
                ReservedPropertyGroupings.TestWeightSensorGrouping);
            DspModule.UnregisterDiagnostic(testWeightSlopeCompensationEnabled,
                ReservedPropertyGroupings.TestWeightGroupings);
            // The DSP firmware version is removed from the DSP module's info group.
            DspModule.UnregisterInfo(DspModule.GetProperty("DSPFirmwareVersion"),
                new DevicePropertyGrouping(Resource.Info, DspModule.ModuleName));

            // The analog module weight becomes the hopper weight. It stops being a data source
            // itself, and its readings feed the hopper data source and the combined total.
            var hopperWeightProperty = AnalogModule.GetProperty(AnalogModule.WeightPropertyName);
            AnalogModule.OverrideMetadata(AnalogModule.WeightPropertyName,
                new DevicePropertyMetadata(displayName: Resource.SubSampler_HopperWeight));
            hopperWeightProperty.ValueReceived += WhenHopperWeightChanges;
            hopperWeightProperty.ValueReceived += WhenCombinedWeightValueChanges;
            AnalogModule.UnregisterDataSource(hopperWeightProperty);

            // The uncompensated analog weight is dropped from the weight diagnostics and detached
            // from the hopper weight.
            var uncompensatedAnalogWeight = AnalogModule.GetProperty(AnalogModule.UncompensatedWeightPropertyName);
            AnalogModule.UnregisterDiagnostic(uncompensatedAnalogWeight, ReservedPropertyGroupings.WeightCategory);
            hopperWeightProperty.UnregisterDependency(AnalogModule.UncompensatedWeightPropertyName);

            // Created only after the analog weight stops being a data source, so the hopper weight
            // comes out as one data source, not two.
            _hopperWeightDataSource = RegisterProperty<double>(
                HopperWeightPropertyName,
                new DevicePropertyMetadata(displayName: Resource.SubSampler_HopperWeight),
                new DevicePropertyValueMetadata(
                    GrainGageDataUnits.WeightDataSourceValidator,
                    GrainGageDataUnits.WeightDataSourceFormatter,
                    GrainGageDataUnits.WeightDataSourceUnits)).AsDataSource();

            // A value arriving on the hopper data source also triggers a recomputation of the
            // combined total.
            _hopperWeightDataSource.ValueReceived += WhenCombinedWeightValueChanges;

            // The remaining analog properties keep their roles and only receive hopper or
            // sub-sampler display names, several of them marked read-only.
            AnalogModule.OverrideMetadata(AnalogModule.WeightTarePropertyName,
                new DevicePropertyMetadata(displayName: Resource.SubSampler_HopperWeightTare, isReadOnly: true));
            AnalogModule.OverrideMetadata(AnalogModule.WeighTimePropertyName,
                new DevicePropertyMetadata(displayName: Resource.SubSampler_HopperWeighTime, isReadOnly: true));
            AnalogModule.OverrideMetadata(AnalogModule.LoadCellCountPropertyName,
                new DevicePropertyMetadata(displayName: Resource.SubSampler_HopperLoadCellCount, isReadOnly: true));
            AnalogModule.OverrideMetadata(AnalogModule.LoadCell1VoltagePropertyName,
                new DevicePropertyMetadata(displayName: Resource.SubSampler_HopperLoadCell1Voltage));
            AnalogModule.OverrideMetadata(AnalogModule.LoadCell2VoltagePropertyName,
                new DevicePropertyMetadata(displayName: Resource.SubSampler_HopperLoadCell2Voltage));
            AnalogModule.OverrideMetadata(AnalogModule.LoadCell3VoltagePropertyName,
                new DevicePropertyMetadata(displayName: Resource.SubSampler_HopperLoadCell3Voltage));
            AnalogModule.OverrideMetadata(AnalogModule.LoadCell1CoefficientPropertyName,
                new DevicePropertyMetadata(displayName: Resource.SubSampler_HopperLoadCell1Coefficient));
            AnalogModule.OverrideMetadata(AnalogModule.LoadCell2CoefficientPropertyName,
                new DevicePropertyMetadata(displayName: Resource.SubSampler_HopperLoadCell2Coefficient));
            AnalogModule.OverrideMetadata(AnalogModule.LoadCell3CoefficientPropertyName,
                new DevicePropertyMetadata(displayName: Resource.SubSampler_HopperLoadCell3Coefficient));
            AnalogModule.OverrideMetadata(AnalogModule.CompensatedTestWeightEopPropertyName,
                new DevicePropertyMetadata(displayName: Resource.SubSampler_SubSamplerWeightEop, isReadOnly: true));
            AnalogModule.OverrideMetadata(AnalogModule.UncompensatedTestWeightEopPropertyName,
                new DevicePropertyMetadata(
                    displayName: Resource.SubSampler_SubSamplerUncompensatedWeightEop, isReadOnly: true));
            AnalogModule.OverrideMetadata(AnalogModule.WeightErrorStatusPropertyName,
                new DevicePropertyMetadata(displayName: Resource.SubSampler_HopperWeightErrorStatus, isReadOnly: true));
            AnalogModule.OverrideMetadata(AnalogModule.WeightTareWarningPropertyName,
                new DevicePropertyMetadata(displayName: Resource.SubSampler_HopperWeightTareWarning, isReadOnly: true));

            // Both analog test-weight properties are removed from the test-weight category, the
            // test-weight sensor group and the data sources.
            var analogTestWeightCoefficient = AnalogModule.GetProperty(AnalogModule.GHMTestWeightPropertyName);
            AnalogModule.UnregisterDiagnostic(analogTestWeightCoefficient,
                ReservedPropertyGroupings.TestWeightCategory);
            AnalogModule.UnregisterDiagnostic(analogTestWeightCoefficient,
                ReservedPropertyGroupings.TestWeightSensorGrouping);
            AnalogModule.UnregisterDataSource(analogTestWeightCoefficient);

            var analogEMTestWeightCoefficient = AnalogModule.GetProperty(AnalogModule.EMTestWeightPropertyName);
            AnalogModule.UnregisterDiagnostic(analogEMTestWeightCoefficient,
                ReservedPropertyGroupings.TestWeightCategory);
            AnalogModule.UnregisterDiagnostic(analogEMTestWeightCoefficient,
                ReservedPropertyGroupings.TestWeightSensorGrouping);
            AnalogModule.UnregisterDataSource(analogEMTestWeightCoefficient);

            // The weight hold-off time, level close threshold and hopper delay settings are taken
            // out of their groups.
            var weightHoldOffTimeProperty = AnalogModule.GetProperty(AnalogModule.WeightHoldOffTimePropertyName);
            AnalogModule.UnregisterSetting(weightHoldOffTimeProperty,
                ReservedPropertyGroupings.WeightSensorGrouping);

            var levelCloseThresholdProperty = AnalogModule.GetProperty(AnalogModule.LevelCloseThresholdPropertyName);
            AnalogModule.UnregisterSetting(levelCloseThresholdProperty,
                ReservedPropertyGroupings.LevelSensorGrouping);

            var hopperDelayProperty = AnalogModule.GetProperty(AnalogModule.HopperDelayPropertyName);
            AnalogModule.UnregisterSetting(hopperDelayProperty, ReservedPropertyGroupings.LevelSensorGrouping);

            // The left and right level sensors lose their threshold settings and their reading and
            // tare diagnostics.
            var rightLevelThresholdProperty = AnalogModule.GetProperty(AnalogModule.RightLevelThresholdPropertyName);
            AnalogModule.UnregisterSetting(rightLevelThresholdProperty, ReservedPropertyGroupings.LevelSensorGrouping);
            var rightLevelReadingProperty = AnalogModule.GetProperty(AnalogModule.RightLevelReadingPropertyName);
            AnalogModule.UnregisterDiagnostic(rightLevelReadingProperty, ReservedPropertyGroupings.LevelSensorGrouping);
            var rightLevelTareProperty = AnalogModule.GetProperty(AnalogModule.RightLevelTarePropertyName);
            AnalogModule.UnregisterDiagnostic(rightLevelTareProperty, ReservedPropertyGroupings.LevelSensorGrouping);

            var leftLevelThresholdProperty = AnalogModule.GetProperty(AnalogModule.LeftLevelThresholdPropertyName);
            AnalogModule.UnregisterSetting(leftLevelThresholdProperty, ReservedPropertyGroupings.LevelSensorGrouping);
            var leftLevelReadingProperty = AnalogModule.GetProperty(AnalogModule.LeftLevelReadingPropertyName);
            AnalogModule.UnregisterDiagnostic(leftLevelReadingProperty, ReservedPropertyGroupings.LevelSensorGrouping);
            var leftLevelTareProperty = AnalogModule.GetProperty(AnalogModule.LeftLevelTarePropertyName);
            AnalogModule.UnregisterDiagnostic(leftLevelTareProperty, ReservedPropertyGroupings.LevelSensorGrouping);

            // These accelerometer, compensation, end-of-process and Q properties leave the weight
            // diagnostics and are detached from the hopper weight. The copy loop further down then
            // no longer sees them.
            var hopperSampleWeightAccelerometerProperty1G = AnalogModule.GetProperty(AnalogModule.SlopeAndMotion1GVoltagePropertyName);
            AnalogModule.UnregisterDiagnostic(hopperSampleWeightAccelerometerProperty1G,
                ReservedPropertyGroupings.WeightCategory);
            hopperWeightProperty.UnregisterDependency(AnalogModule.SlopeAndMotion1GVoltagePropertyName);

            var hopperSlopeCompensationEnabled = AnalogModule.GetProperty(
                AnalogModule.SlopeAndMotionCompensationEnabledPropertyName);
            AnalogModule.UnregisterSetting(hopperSlopeCompensationEnabled,
                ReservedPropertyGroupings.WeightSensorGrouping);
            AnalogModule.UnregisterDiagnostic(hopperSlopeCompensationEnabled,
                ReservedPropertyGroupings.WeightCategory);

            var compensatedTestWeightEopProperty = AnalogModule.GetProperty(AnalogModule.CompensatedTestWeightEopPropertyName);
            AnalogModule.UnregisterDiagnostic(compensatedTestWeightEopProperty,
                ReservedPropertyGroupings.WeightCategory);
            hopperWeightProperty.UnregisterDependency(AnalogModule.CompensatedTestWeightEopPropertyName);

            var uncompensatedTestWeightEopProperty = AnalogModule.GetProperty(AnalogModule.UncompensatedTestWeightEopPropertyName);
            AnalogModule.UnregisterDiagnostic(uncompensatedTestWeightEopProperty,
                ReservedPropertyGroupings.WeightCategory);
            hopperWeightProperty.UnregisterDependency(AnalogModule.UncompensatedTestWeightEopPropertyName);

            var sampleWeightTestWeightAccelerometerVoltageProperty = AnalogModule.GetProperty(AnalogModule.SlopeAndMotionVoltagePropertyName);
            AnalogModule.UnregisterDiagnostic(sampleWeightTestWeightAccelerometerVoltageProperty,
                ReservedPropertyGroupings.WeightCategory);
            hopperWeightProperty.UnregisterDependency(AnalogModule.SlopeAndMotionVoltagePropertyName);

            var hopperQ = AnalogModule.GetProperty(AnalogModule.QPropertyName);
            AnalogModule.UnregisterDiagnostic(hopperQ, ReservedPropertyGroupings.WeightCategory);
            hopperWeightProperty.UnregisterDependency(AnalogModule.QPropertyName);

            var hopperQTare = AnalogModule.GetProperty(AnalogModule.QTarePropertyName);
            AnalogModule.UnregisterDiagnostic(hopperQTare, ReservedPropertyGroupings.WeightCategory);
            hopperWeightProperty.UnregisterDependency(AnalogModule.QTarePropertyName);

            // The device-level minimum weight threshold and settle time settings leave the weight
            // sensor group; only settle time is also detached from the hopper weight.
            var minimumWeightThresholdProperty = GetProperty(MinimumWeightThresholdPropertyName);
            UnregisterSetting(minimumWeightThresholdProperty, ReservedPropertyGroupings.WeightSensorGrouping);
            var settleTimeProperty = GetProperty(SettleTimePropertyName);
            UnregisterSetting(settleTimeProperty, ReservedPropertyGroupings.WeightSensorGrouping);
            hopperWeightProperty.UnregisterDependency(SettleTimePropertyName);

            // Must run after all the removals above: whatever dependencies the analog weight still
            // has are copied onto the hopper data source. If it ran earlier, the removed
            // properties would be copied too.
            foreach (var dependentProperty in hopperWeightProperty.Dependencies)
                _hopperWeightDataSource.RegisterDependency(dependentProperty);

            // The diagnostic and collection weight streaming-rate properties are removed from the
            // weight sensor settings group.
            var hopperDiagnosticsWeightStreamingRate = AnalogModule.GetProperty(
                DspModule.DiagnosticsWeightStreamingRatePropertyName);
            DspModule.UnregisterSetting(hopperDiagnosticsWeightStreamingRate,
                ReservedPropertyGroupings.WeightSensorGrouping);
            var hopperCollectionWeightStreamingRate = AnalogModule.GetProperty(
                DspModule.CollectionWeightStreamingRatePropertyName);
            DspModule.UnregisterSetting(hopperCollectionWeightStreamingRate,
                ReservedPropertyGroupings.WeightSensorGrouping);
        }

        /// <summary>
        /// Needs the hopper and sub-sample data sources from OverrideProperties; if it ran first,
        /// both RegisterDependency calls would receive null.
        /// </summary>
        private void RegisterProperties()
        {
            // The combined weight is both the device's data source (returned by WeightDataSource)
            // and a weight diagnostic, and it depends on the two partial weights.
            _combinedWeightDataSource =
                RegisterProperty<Double>(CombinedWeightPropertyName,
                    new DevicePropertyMetadata(
                        displayName: Resource.SubSampler_CombinedWeight),
                    new DevicePropertyValueMetadata(
                        GrainGageDataUnits.WeightDataSourceValidator,
                        GrainGageDataUnits.WeightDataSourceFormatter,
                        GrainGageDataUnits.WeightDataSourceUnits))
                .AsDataSource()
                .AsDiagnostic(ReservedPropertyGroupings.WeightGroupings);

            _combinedWeightDataSource.RegisterDependency(_subWeightDataSource);
            _combinedWeightDataSource.RegisterDependency(_hopperWeightDataSource);

            // Auto-tare is a boolean setting in the weight sensor settings group, shown through a
            // boolean formatter.
            RegisterProperty<bool>(WeightAutoTareEnabledPropertyName,
                new DevicePropertyMetadata(displayName: Resource.AutoTareWeight,
                                           description: Resource.WeightAutoTareEnabled_Description),
                new DevicePropertyValueMetadata(
                    new BooleanValueFormatter()))
                .AsSetting(ReservedPropertyGroupings.WeightSensorGrouping);
        }

        /// <summary>
        /// The order matters: the firmware requirement, grain gage system and poller are set up
        /// before the property changes, and OverrideProperties must precede RegisterProperties.
        /// </summary>
        private void SetupDevice()
        {
            HM800FirmwareInstaller.OverrideVersionRequirement(_minimumFirmwareVersion);

            AnalogModule.GrainGageSystem = GrainGageSystem.GHMForageSub;
            // First throws InvalidOperationException if the executing assembly has no
            // informational version attribute, which stops the whole setup.
            _version = (Assembly.GetExecutingAssembly().GetCustomAttributes(
                typeof(AssemblyInformationalVersionAttribute), false)
                .Cast<AssemblyInformationalVersionAttribute>().First()).InformationalVersion;
            // Weight streaming from the analog poller is switched off here.
            AnalogModule.WeightPoller.DisableStreaming();
            
            OverrideProperties();
            RegisterProperties();

            // Actuator 1 is the weigh bucket and actuator 4 the auxiliary one. Actuators 2 and 3
            // keep generic names formatted as the resource word plus their number, for example
            // "Actuator 2".
            ActuatorModule1.Actuator1.SetActuatorName(Resource.WeighBucketActuatorName);
            ActuatorModule1.Actuator2.SetActuatorName(String.Format("{0} 2", Resource.Actuator));
            ActuatorModule1.Actuator3.SetActuatorName(String.Format("{0} 3", Resource.Actuator));
            ActuatorModule1.Actuator4.SetActuatorName(Resource.AuxActuatorName);

            // Lines added to the script runner's header: they import the sub-sampler script module
            // and create analog, tare and data control objects for this device and logger, each
            // also bound to a shorter alias.
            ScriptRunner.Header.Add("from hm800subsampler import *");
            ScriptRunner.Header.Add("analog_control = SubSamplerAnalogControl(device, logger)");
            ScriptRunner.Header.Add("analog = analog_control");
            ScriptRunner.Header.Add("tare_control = SubSamplerTareControl(device, logger)");
            ScriptRunner.Header.Add("tare = tare_control");
            ScriptRunner.Header.Add("data_control = SubSamplerDataControl(device, logger)");
            ScriptRunner.Header.Add("data = data_control");
        }

        /// <summary>
        /// Raised by the DSP test-weight weight, the sub-sample data source, the analog weight and
        /// the hopper data source, so one reading can cause several recomputations. The sum reads
        /// the two current DSP module values, not the event's own value: with TestWeightWeight 0.5
        /// and Weight 2.0 the combined weight is 2.5.
        /// </summary>
        private void WhenCombinedWeightValueChanges(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            double weight = DspModule.TestWeightWeight + DspModule.Weight;

            // Diagnostic readings update the combined property as a diagnostic value through
            // TrySetPropertyValue; other readings set the data source value directly.
            if (e.Diagnostic)
                TrySetPropertyValue(CombinedWeightPropertyName, weight, diagnostic: true);
            else
                _combinedWeightDataSource.SetValue(weight);
        }

        private void WhenHopperWeightChanges(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            if (!e.Diagnostic)
                _hopperWeightDataSource.SetValue(Convert.ToDouble(e.Value));
        }

        /// <summary>
        /// Same as the hopper handler, but for the DSP test-weight weight feeding the sub-sample
        /// data source; diagnostic readings are not copied.
        /// </summary>
        private void WhenSubWeightChanges(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            if (!e.Diagnostic)
                _subWeightDataSource.SetValue(Convert.ToDouble(e.Value));
        }

        #endregion
    }
}
