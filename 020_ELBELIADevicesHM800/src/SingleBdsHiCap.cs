using System;
using System.Linq;
using System.Reflection;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Scripting;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Provides interface/communication to/from the Single BDS HiCap.
    /// </summary>
    public class SingleBdsHiCap : BDSDevice
    {
        #region Contants

        public const string DeviceName = "Single BDS HiCap";

        private const int ObserversCount = 1;


        #endregion Contants

        #region Fields

        private String _version;

        #endregion Fields


        #region Constructor

        /// <summary>
        /// Constructs a new instance of <see cref="SingleBdsHiCap"/>.
        /// </summary>
        public SingleBdsHiCap(IDeviceLogger logger)
            : this(new DeviceScriptRunner(DeviceName), new CanModuleBuilder(new CanCommunication(logger), logger), logger)
        {
        }

        /// <summary>
        /// Constructs a new instance of <see cref="SingleBdsHiCap" />.
        /// </summary>
        /// <param name="scriptRunner">The script runner.</param>
        /// <param name="moduleBuilder">The module builder.</param>
        /// <param name="logger">The logger to be used.</param>
        public SingleBdsHiCap(DeviceScriptRunner scriptRunner, HM800ModuleBuilder moduleBuilder, IDeviceLogger logger)
            : base(scriptRunner, moduleBuilder, logger)
        {
            // SetupDevice runs after the base constructor, so AnalogModule must already be built
            // by the base class; the overrides below act on those already-registered properties.
            SetupDevice();
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Gets human readable name of the device.
        /// </summary>
        public override string Name => DeviceName;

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
        public override string Version => _version;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Check if the device can collect with the given collection mode
        /// </summary>
        /// <param name="collectionMode">Collection mode to check if device can collect</param>
        /// <returns>True device can collect false otherwise</returns>
        public override bool CanCollectInMode(CollectionMode collectionMode)
        {
            // Only Normal and Diagnostic collection are accepted; every other mode is refused for
            // this model.
            return (collectionMode == CollectionMode.Normal) ||
                   (collectionMode == CollectionMode.Diagnostic);
        }

        /// <summary>
        /// Hides the hold-off, close-threshold and hopper-delay settings and the left level sensor,
        /// because this single gauge reports level only through the right-hand properties.
        /// </summary>
        private void OverrideProperties()
        {
            var weightHoldOffTimeProperty = AnalogModule.GetProperty("WeightHoldOffTime");
            AnalogModule.UnregisterSetting(weightHoldOffTimeProperty, ReservedPropertyGroupings.WeightSensorGrouping);

            var levelCloseThreshold = AnalogModule.GetProperty("LevelCloseThreshold");
            AnalogModule.UnregisterSetting(levelCloseThreshold, ReservedPropertyGroupings.LevelSensorGrouping);

            var hopperDelay = AnalogModule.GetProperty("HopperDelay");
            AnalogModule.UnregisterSetting(hopperDelay, ReservedPropertyGroupings.LevelSensorGrouping);
            // The right-hand level properties get the generic level captions so the one remaining
            // sensor is shown without a side; only the tare entry is passed true.
            AnalogModule.OverrideMetadata("RightLevelThreshold", new DevicePropertyMetadata(Devices.Properties.Resource.LevelThreshold, false));
            AnalogModule.OverrideMetadata("RightLevelReading", new DevicePropertyMetadata(Devices.Properties.Resource.LevelReading, false));
            AnalogModule.OverrideMetadata("RightLevelTare", new DevicePropertyMetadata(Devices.Properties.Resource.LevelTare, true));

            // Left level threshold is removed as a setting, while its reading and tare are removed
            // from the level diagnostics.
            var leftLevelThreshold = AnalogModule.GetProperty("LeftLevelThreshold");
            AnalogModule.UnregisterSetting(leftLevelThreshold, ReservedPropertyGroupings.LevelSensorGrouping);

            var leftLevelReading = AnalogModule.GetProperty("LeftLevelReading");
            AnalogModule.UnregisterDiagnostic(leftLevelReading, ReservedPropertyGroupings.LevelCategory);

            var leftLevelTare = AnalogModule.GetProperty("LeftLevelTare");
            AnalogModule.UnregisterDiagnostic(leftLevelTare, ReservedPropertyGroupings.LevelCategory);
        }

        private void SetupDevice()
        {
            // The version shown is the informational version of this assembly, not one read from
            // the device; First throws if the attribute is absent.
            var versionAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
            var versionAttribute = (AssemblyInformationalVersionAttribute)versionAttributes.First();
            _version = versionAttribute.InformationalVersion;


            // The gauge type is set before OverrideProperties runs, keeping the same order the
            // other models use.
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
            // Base handling runs first; after that, real-time data is turned back on only for
            // normal collection, only when it was requested, and never after a flush cycle.
            base.OnCycleCompleted(observer, currentCycle, flush);
            if (CollectionMode == CollectionMode.Normal && IsRealTimeDataRequested && !flush)
            {
                EnableRealTimeData();
            }
        }
        #endregion Methods
    }

}
