/*
 * Configures an HM800Device as the single-observer HiCap variant. Construction runs the base
 * constructor first and then SetupDevice, which reads the version from the assembly's
 * informational version attribute and sets the analog module's grain gage system. It then removes
 * or relabels analog module properties this variant does not expose, and finally replaces the
 * timing limits of four actuators. At runtime the class reports voltage-based test weight and
 * allows only Normal and Diagnostic collection. After each normal, non-flush cycle it turns
 * real-time data back on when that data was requested.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Modules.Actuators;
using ELBELIA.Devices.Scripting;
using JS.Common.Units;


namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Provides interface/communication to/from the Single HiCap.
    /// </summary>
    public class SingleHiCap : HM800Device
    {
        #region Contants

        /// <summary>
        /// Used both as the script runner's name in the logger-only constructor and as the value of
        /// Name.
        /// </summary>
        protected internal const string DeviceName = "Single HiCap";
        /// <summary>
        /// Reported through TotalObservers; this variant has a single observer.
        /// </summary>
        private const int ObserversCount = 1;

        #endregion Contants

        #region Fields

        /// <summary>
        /// Assigned once in SetupDevice during construction, and read through Version.
        /// </summary>
        private String _version;

        #endregion Fields


        #region Constructor

        /// <summary>
        /// Constructs a new instance of <see cref="SingleHiCap"/>.
        /// </summary>
        public SingleHiCap(IDeviceLogger logger)
            : this(new DeviceScriptRunner(DeviceName), new CanModuleBuilder(new CanCommunication(logger), logger), logger)
        {
        }

        /// <summary>
        /// Constructs a new instance of <see cref="SingleHiCap" />.
        /// </summary>
        /// <param name="scriptRunner">The script runner.</param>
        /// <param name="moduleBuilder">The module builder.</param>
        /// <param name="logger">The logger to be used.</param>
        public SingleHiCap(DeviceScriptRunner scriptRunner, HM800ModuleBuilder moduleBuilder, IDeviceLogger logger)
            : base(scriptRunner, moduleBuilder, logger)
        {
            // Runs after the base constructor, because SetupDevice uses AnalogModule and
            // ActuatorModule1, which the base class supplies.
            SetupDevice();
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets human readable name of the device.
        /// </summary>
        public override string Name => DeviceName;

        /// <summary>
        /// Gets a data source which the test weight is collected from.
        /// </summary>
        /// <returns>
        /// A data source which the test weight is collected from.
        /// </returns>
        public sealed override IDataSourceProperty TestWeightDataSource => base.TestWeightDataSource;

        /// <summary>
        /// Gets the test weight type.
        /// </summary>
        public override TestWeightType TestWeightType => TestWeightType.Voltage;

        /// <summary>
        /// Gets the total number of observers available on a device.
        /// </summary>
        public override int TotalObservers => ObserversCount;

        /// <summary>
        /// Gets device firmware version.
        /// </summary>
        /// <returns>
        /// A firmware version.
        /// </returns>
        public override String Version => _version;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Check if the device can collect with the given collection mode
        /// </summary>
        /// <param name="collectionMode">Collection mode to check if device can collect</param>
        /// <returns>True device can collect false otherwise</returns>
        public override bool CanCollectInMode(CollectionMode collectionMode)
        {
            // Any other collection mode returns false.
            return (collectionMode == CollectionMode.Normal) ||
                   (collectionMode == CollectionMode.Diagnostic);
        }

        /// <summary>
        /// Hides analog module properties that do not apply to this variant, and relabels the
        /// right-side level properties. It then calls OverrideTimings.
        /// </summary>
        private void OverrideProperties()
        {
            // The test weight property is removed from both diagnostic groupings and from the data
            // sources.
            var testWeight = AnalogModule.GetProperty("GHMTestWeight");
            AnalogModule.UnregisterDiagnostic(testWeight, ReservedPropertyGroupings.TestWeightCategory);
            AnalogModule.UnregisterDiagnostic(testWeight, ReservedPropertyGroupings.TestWeightSensorGrouping);
            AnalogModule.UnregisterDataSource(testWeight);

            // The next three properties are dropped from the settings groupings they were
            // registered under.
            var weightHoldOffTimeProperty = AnalogModule.GetProperty("WeightHoldOffTime");
            AnalogModule.UnregisterSetting(weightHoldOffTimeProperty, ReservedPropertyGroupings.WeightSensorGrouping);

            var levelCloseThreshold = AnalogModule.GetProperty("LevelCloseThreshold");
            AnalogModule.UnregisterSetting(levelCloseThreshold, ReservedPropertyGroupings.LevelSensorGrouping);

            var hopperDelay = AnalogModule.GetProperty("HopperDelay");
            AnalogModule.UnregisterSetting(hopperDelay, ReservedPropertyGroupings.LevelSensorGrouping);
            // The right-side level properties stay registered, but their display metadata is
            // replaced with resource strings. Only the tare entry is created with true.
            AnalogModule.OverrideMetadata("RightLevelThreshold", new DevicePropertyMetadata(Devices.Properties.Resource.LevelThreshold, false));
            AnalogModule.OverrideMetadata("RightLevelReading", new DevicePropertyMetadata(Devices.Properties.Resource.LevelReading, false));
            AnalogModule.OverrideMetadata("RightLevelTare", new DevicePropertyMetadata(Devices.Properties.Resource.LevelTare, true));

            // The left-side level threshold is removed from settings, and its reading and tare are
            // removed from the level diagnostics.
            var leftLevelThreshold = AnalogModule.GetProperty("LeftLevelThreshold");
            AnalogModule.UnregisterSetting(leftLevelThreshold, ReservedPropertyGroupings.LevelSensorGrouping);

            var leftLevelReading = AnalogModule.GetProperty("LeftLevelReading");
            AnalogModule.UnregisterDiagnostic(leftLevelReading, ReservedPropertyGroupings.LevelCategory);

            var leftLevelTare = AnalogModule.GetProperty("LeftLevelTare");
            AnalogModule.UnregisterDiagnostic(leftLevelTare, ReservedPropertyGroupings.LevelCategory);
            // Actuator timing overrides are applied last, after all analog module changes.
            OverrideTimings();
        }

        /// <summary>
        /// Gives each of the four actuators on ActuatorModule1 new validators for open transition,
        /// open state and close transition times. Every value is in milliseconds, with a step of
        /// 25.
        /// </summary>
        private void OverrideTimings()
        {
            // Actuator1's open transition time allows 100 to 10000 ms.
            ActuatorModule1.Actuator1.OverrideMetadata(GateActuator.OpenTransitionTimePropertyName,                
                new DevicePropertyValueMetadata(new NumericPropertyValueValidator(100, 10000)
                {
                    IncrementSize = 25
                },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            // Only Actuator1's open state time uses the narrower range of 25 to 4000 ms. Every
            // other timing in this method uses 100 to 10000 ms.
            ActuatorModule1.Actuator1.OverrideMetadata(Actuator.OpenStateTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(25, 4000)
                    {
                        IncrementSize = 25
                    },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            ActuatorModule1.Actuator1.OverrideMetadata(GateActuator.CloseTransitionTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(100, 10000)
                    {
                        IncrementSize = 25
                    },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            // Actuator2, and likewise Actuator3 and Actuator4 below, use 100 to 10000 ms for all
            // three timings, including open state.
            ActuatorModule1.Actuator2.OverrideMetadata(GateActuator.OpenTransitionTimePropertyName,                
                new DevicePropertyValueMetadata(new NumericPropertyValueValidator(100, 10000)
                {
                    IncrementSize = 25
                },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            ActuatorModule1.Actuator2.OverrideMetadata(Actuator.OpenStateTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(100, 10000)
                    {
                        IncrementSize = 25
                    },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            ActuatorModule1.Actuator2.OverrideMetadata(GateActuator.CloseTransitionTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(100, 10000)
                    {
                        IncrementSize = 25
                    },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));


            // Each call builds its own validator and units objects, so one actuator's limits can
            // be changed without touching the others.
            ActuatorModule1.Actuator3.OverrideMetadata(GateActuator.OpenTransitionTimePropertyName,                
                new DevicePropertyValueMetadata(new NumericPropertyValueValidator(100, 10000)
                {
                    IncrementSize = 25
                },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            ActuatorModule1.Actuator3.OverrideMetadata(Actuator.OpenStateTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(100, 10000)
                    {
                        IncrementSize = 25
                    },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            ActuatorModule1.Actuator3.OverrideMetadata(GateActuator.CloseTransitionTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(100, 10000)
                    {
                        IncrementSize = 25
                    },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));


            ActuatorModule1.Actuator4.OverrideMetadata(GateActuator.OpenTransitionTimePropertyName,                
                new DevicePropertyValueMetadata(new NumericPropertyValueValidator(100, 10000)
                {
                    IncrementSize = 25
                },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            ActuatorModule1.Actuator4.OverrideMetadata(Actuator.OpenStateTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(100, 10000)
                    {
                        IncrementSize = 25
                    },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));

            ActuatorModule1.Actuator4.OverrideMetadata(GateActuator.CloseTransitionTimePropertyName,
                new DevicePropertyValueMetadata(
                    new NumericPropertyValueValidator(100, 10000)
                    {
                        IncrementSize = 25
                    },
                    new DevicePropertyUnits(Unit.Milliseconds, Unit.Milliseconds, Unit.Milliseconds)));
        }
     
        /// <summary>
        /// Reads the informational version from the assembly that contains this class. First throws
        /// InvalidOperationException if that attribute is absent.
        /// </summary>
        private void SetupDevice()
        {
            var versionAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
            var versionAttribute = (AssemblyInformationalVersionAttribute)versionAttributes.First();
            _version = versionAttribute.InformationalVersion;

            // Selects the single-gage grain system before the property overrides run.
            AnalogModule.GrainGageSystem = GrainGageSystem.HCGGSingle;

            OverrideProperties();
        }

        /// <summary>
        /// Completes the collect mode.
        /// </summary>
        /// <param name="observer">The observer used for collect mode.</param>
        /// <param name="currentCycle">The last completed cycle.</param>
        /// <param name="flush">If the cycle is completed because this is a flush cycle.</param>
        protected override void OnCycleCompleted(int observer, int currentCycle, bool flush)
        {
            // The base handling runs first, and real-time data is re-enabled only afterwards.
            base.OnCycleCompleted(observer, currentCycle, flush);
            // Flush cycles and Diagnostic mode leave real-time data off, as does a cycle where no
            // real-time data was requested.
            if (CollectionMode == CollectionMode.Normal && IsRealTimeDataRequested && !flush)
            {
                EnableRealTimeData();
            }
        }
        #endregion Methods
    }

}
