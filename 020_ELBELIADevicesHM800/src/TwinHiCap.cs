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
    /// Provides interface/communication to/from the Twin HiCap.
    /// </summary>
    public class TwinHiCap : HM800Device
    {
        #region Contants

        public const string DeviceName = "Twin HiCap";
        private const int ObserversCount = 2;


        #endregion Contants

        #region Fields

        private String _version;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Constructs a new instance of <see cref="TwinHiCap"/>.
        /// </summary>
        public TwinHiCap(IDeviceLogger logger)
            : this(new DeviceScriptRunner(DeviceName), new CanModuleBuilder(new CanCommunication(logger), logger), logger)
        {
        }

        /// <summary>
        /// Constructs a new instance of <see cref="TwinHiCap" />.
        /// </summary>
        /// <param name="scriptRunner">The script runner.</param>
        /// <param name="moduleBuilder">The module builder.</param>
        /// <param name="logger">The logger to be used.</param>
        public TwinHiCap(DeviceScriptRunner scriptRunner, HM800ModuleBuilder moduleBuilder, IDeviceLogger logger)
            : base(scriptRunner, moduleBuilder, logger)
        {
            // SetupDevice runs after the base constructor, so AnalogModule must already exist.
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
            // Only Normal and Diagnostic collection are accepted.
            return (collectionMode == CollectionMode.Normal) ||
                   (collectionMode == CollectionMode.Diagnostic);
        }

        /// <summary>
        /// Removes the GHM test weight from both diagnostic groupings and the data sources, and
        /// hides the same three analog settings as the twin BDS model. The level sensors and
        /// actuator timings are left unchanged.
        /// </summary>
        private void OverrideProperties()
        {
            var testWeight = AnalogModule.GetProperty("GHMTestWeight");
            AnalogModule.UnregisterDiagnostic(testWeight, ReservedPropertyGroupings.TestWeightCategory);
            AnalogModule.UnregisterDiagnostic(testWeight, ReservedPropertyGroupings.TestWeightSensorGrouping);
            AnalogModule.UnregisterDataSource(testWeight);

            var weightHoldOffTimeProperty = AnalogModule.GetProperty("WeightHoldOffTime");
            AnalogModule.UnregisterSetting(weightHoldOffTimeProperty, ReservedPropertyGroupings.WeightSensorGrouping);

            var levelCloseThreshold = AnalogModule.GetProperty("LevelCloseThreshold");
            AnalogModule.UnregisterSetting(levelCloseThreshold, ReservedPropertyGroupings.LevelSensorGrouping);

            var hopperDelay = AnalogModule.GetProperty("HopperDelay");
            AnalogModule.UnregisterSetting(hopperDelay, ReservedPropertyGroupings.LevelSensorGrouping);
        }
        private void SetupDevice()
        {
            // The version comes from this assembly's informational attribute; First throws if the
            // attribute is absent.
            var versionAttributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false);
            var versionAttribute = (AssemblyInformationalVersionAttribute)versionAttributes.First();
            _version = versionAttribute.InformationalVersion;

            // Twin gauge type to match the two observers.
            AnalogModule.GrainGageSystem = GrainGageSystem.HCGGTwin;

            OverrideProperties();
        }
    }
    #endregion Methods
}
