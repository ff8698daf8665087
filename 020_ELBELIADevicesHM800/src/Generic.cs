/*
 * Configures an HM800 device whose analog module is set to the GHMForage grain gage system. At
 * construction, SetupDevice records the assembly's informational version, unregisters a fixed set
 * of analog module and device properties from their setting, diagnostic and data-source groupings,
 * and registers a boolean auto-tare setting. Slope and motion compensation is kept off at three
 * points: SetupDevice, SaveSettings before the base save, and OverrideSettings, which also saves
 * the analog module when it finds the flag on. Only the Standard collection mode is accepted.
 */
using System;
using System.Linq;
using System.Reflection;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.Scripting;

namespace ELBELIA.Devices.HM800
{
    public class Generic : HM800Device
    {
        #region Constants and Fields

        /// <summary>
        /// Key used both to register the auto-tare setting in SetupDevice and to read and write it
        /// in WeightAutoTareEnabled, so both places stay in step only while they share this one
        /// field.
        /// </summary>
        public readonly string WeightAutoTareEnabledPropertyName = "WeightAutoTareEnabled";

        /// <summary>
        ///     The device name.
        /// </summary>
        public const string DeviceName = "Generic";

        /// <summary>
        /// Reported as TotalObservers; a single observer for this device.
        /// </summary>
        private const int ObserversCount = 1;

        /// <summary>
        /// Null until SetupDevice fills it from the assembly's informational version during
        /// construction.
        /// </summary>
        private string _version;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds the default script runner under DeviceName and a CAN module builder, handing the
        /// same logger to the CAN communication, the builder and the base device.
        /// </summary>
        public Generic(IDeviceLogger logger)
            : this(new DeviceScriptRunner(DeviceName),
                new CanModuleBuilder(new CanCommunication(logger), logger), logger)
        {
        }

        public Generic(DeviceScriptRunner scriptRunner, HM800ModuleBuilder moduleBuilder,
            IDeviceLogger logger)
            : base(scriptRunner, moduleBuilder, logger)
        {
            // Runs after the base constructor has finished, and it works on AnalogModule, so it
            // relies on that base setup being complete.
            SetupDevice();
        }

        #endregion

        #region Properties

        public override string Name => DeviceName;

        public override bool RepetitiveWeightSupported => true;

        /// <summary>
        /// Null because OverrideProperties unregisters both analog test weight properties as data
        /// sources; sealed so derived devices cannot offer one.
        /// </summary>
        public sealed override IDataSourceProperty TestWeightDataSource => null;

        public override TestWeightType TestWeightType => TestWeightType.Auto;

        public override int TotalObservers => ObserversCount;

        public override string Version => _version;

        public bool WeightAutoTareEnabled
        {
            // Reads and writes go through the property registered in SetupDevice under
            // WeightAutoTareEnabledPropertyName.
            get { return GetPropertyValue<bool>(WeightAutoTareEnabledPropertyName); }
            set { SetPropertyValue(WeightAutoTareEnabledPropertyName, value); }
        }

        #endregion

        #region Operations

        public override bool CanCollectInMode(CollectionMode collectionMode)
        {
            // Any mode other than CollectionMode.Standard returns false.
            return collectionMode == CollectionMode.Standard;
        }

        public override void SaveSettings()
        {
            // Cleared before the base save so that the stored settings always carry compensation
            // disabled, whatever was set since.
            AnalogModule.SlopeAndMotionCompensationEnabled = false;
            base.SaveSettings();
        }

        protected override void OverrideSettings()
        {
            // The base overrides are applied first, so a compensation flag they leave on is still
            // caught here.
            base.OverrideSettings();

            // The analog module is saved only when the flag was actually on; if it is already off,
            // no extra save is made.
            if (AnalogModule.SlopeAndMotionCompensationEnabled)
            {
                AnalogModule.SlopeAndMotionCompensationEnabled = false;
                AnalogModule.SaveSettings();
            }
        }

        /// <summary>
        /// Removes analog module properties from the groupings the device exposes: the two test
        /// weight properties from diagnostics and data sources, the weight hold-off and level
        /// sensor settings, the left and right level readings and tares, the slope and motion
        /// values, Q and QTare, and finally the device's own minimum weight threshold setting.
        /// </summary>
        private void OverrideProperties()
        {
            var existingProperty = AnalogModule.GetProperty("GHMTestWeight");
            AnalogModule.UnregisterDiagnostic(existingProperty,
                ReservedPropertyGroupings.TestWeightCategory);
            AnalogModule.UnregisterDiagnostic(existingProperty,
                ReservedPropertyGroupings.TestWeightSensorGrouping);
            AnalogModule.UnregisterDataSource(existingProperty);

            existingProperty = AnalogModule.GetProperty("EMTestWeight");
            AnalogModule.UnregisterDiagnostic(existingProperty,
                ReservedPropertyGroupings.TestWeightCategory);
            AnalogModule.UnregisterDiagnostic(existingProperty,
                ReservedPropertyGroupings.TestWeightSensorGrouping);
            AnalogModule.UnregisterDataSource(existingProperty);

            existingProperty = AnalogModule.GetProperty("WeightHoldOffTime");
            AnalogModule.UnregisterSetting(existingProperty, ReservedPropertyGroupings.WeightSensorGrouping);

            existingProperty = AnalogModule.GetProperty("LevelCloseThreshold");
            AnalogModule.UnregisterSetting(existingProperty, ReservedPropertyGroupings.LevelSensorGrouping);

            existingProperty = AnalogModule.GetProperty("HopperDelay");
            AnalogModule.UnregisterSetting(existingProperty, ReservedPropertyGroupings.LevelSensorGrouping);

            existingProperty = AnalogModule.GetProperty("RightLevelThreshold");
            AnalogModule.UnregisterSetting(existingProperty, ReservedPropertyGroupings.LevelSensorGrouping);

            existingProperty = AnalogModule.GetProperty("RightLevelReading");
            AnalogModule.UnregisterDiagnostic(existingProperty, ReservedPropertyGroupings.LevelSensorGrouping);

            existingProperty = AnalogModule.GetProperty("RightLevelTare");
            AnalogModule.UnregisterDiagnostic(existingProperty, ReservedPropertyGroupings.LevelSensorGrouping);

            existingProperty = AnalogModule.GetProperty("LeftLevelThreshold");
            AnalogModule.UnregisterSetting(existingProperty, ReservedPropertyGroupings.LevelSensorGrouping);

            existingProperty = AnalogModule.GetProperty("LeftLevelReading");
            AnalogModule.UnregisterDiagnostic(existingProperty, ReservedPropertyGroupings.LevelSensorGrouping);

            existingProperty = AnalogModule.GetProperty("LeftLevelTare");
            AnalogModule.UnregisterDiagnostic(existingProperty, ReservedPropertyGroupings.LevelSensorGrouping);

            existingProperty = AnalogModule.GetProperty("SlopeAndMotion1GVoltage");
            AnalogModule.UnregisterDiagnostic(existingProperty,
                ReservedPropertyGroupings.WeightCategory);

            // Dropped both as a weight sensor setting and as a weight diagnostic, since this
            // device keeps compensation disabled.
            existingProperty = AnalogModule.GetProperty(
                "SlopeAndMotionCompensationEnabled");
            AnalogModule.UnregisterSetting(existingProperty, ReservedPropertyGroupings.WeightSensorGrouping);
            AnalogModule.UnregisterDiagnostic(existingProperty,
                ReservedPropertyGroupings.WeightCategory);

            existingProperty =
                AnalogModule.GetProperty("CompensatedTestWeightEop");
            AnalogModule.UnregisterDiagnostic(existingProperty,
                ReservedPropertyGroupings.WeightCategory);

            existingProperty =
                AnalogModule.GetProperty("UncompensatedTestWeightEop");
            AnalogModule.UnregisterDiagnostic(existingProperty,
                ReservedPropertyGroupings.WeightCategory);

            existingProperty = AnalogModule.GetProperty("SlopeAndMotionVoltage");
            AnalogModule.UnregisterDiagnostic(existingProperty,
                ReservedPropertyGroupings.WeightCategory);

            existingProperty = AnalogModule.GetProperty("Q");
            AnalogModule.UnregisterDiagnostic(existingProperty,
                ReservedPropertyGroupings.WeightCategory);

            existingProperty = AnalogModule.GetProperty("QTare");
            AnalogModule.UnregisterDiagnostic(existingProperty,
                ReservedPropertyGroupings.WeightCategory);

            // Unlike the calls above, this one goes through the device's own property registry,
            // not AnalogModule.
            existingProperty = GetProperty(HM800Device.MinimumWeightThresholdPropertyName);
            UnregisterSetting(existingProperty, ReservedPropertyGroupings.WeightSensorGrouping);
        }

        private void SetupDevice()
        {
            // First() throws InvalidOperationException if the executing assembly carries no
            // AssemblyInformationalVersionAttribute.
            var versions =
                (AssemblyInformationalVersionAttribute[])Assembly.GetExecutingAssembly()
                    .GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
            _version = versions.First().InformationalVersion;

            // Set before the property overrides and before compensation is turned off.
            AnalogModule.GrainGageSystem = GrainGageSystem.GHMForage;

            OverrideProperties();

            // Registers the auto-tare flag with resource text for name and description and a
            // boolean formatter, and shows it as a setting in the weight sensor grouping.
            RegisterProperty<bool>(WeightAutoTareEnabledPropertyName,
                new DevicePropertyMetadata(Resource.AutoTareWeight,
                    Resource.WeightAutoTareEnabled_Description),
                new DevicePropertyValueMetadata(new BooleanValueFormatter())).AsSetting(
                        ReservedPropertyGroupings.WeightSensorGrouping);

            // Cleared last, after all properties are in place, so the device starts with
            // compensation off.
            AnalogModule.SlopeAndMotionCompensationEnabled = false;
        }

        #endregion
    }
}
