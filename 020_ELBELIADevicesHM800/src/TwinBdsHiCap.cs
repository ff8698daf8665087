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
    /// Provides interface/communication to/from the Twin BDS HiCap.
    /// </summary>
    public class TwinBdsHiCap : BDSDevice
    {
        #region Contants

        public const string DeviceName = "Twin BDS HiCap";
        private const int ObserversCount = 2;

        #endregion Contants

        #region Fields

        private String _version;

        #endregion Fields


        #region Constructor

        /// <summary>
        /// Constructs a new instance of <see cref="TwinBdsHiCap"/>.
        /// </summary>
        public TwinBdsHiCap(IDeviceLogger logger)
            : this(new DeviceScriptRunner(DeviceName), new CanModuleBuilder(new CanCommunication(logger), logger), logger)
        {
        }

        /// <summary>
        /// Constructs a new instance of <see cref="TwinBdsHiCap" />.
        /// </summary>
        /// <param name="scriptRunner">The script runner.</param>
        /// <param name="moduleBuilder">The module builder.</param>
        /// <param name="logger">The logger to be used.</param>
        public TwinBdsHiCap(DeviceScriptRunner scriptRunner, HM800ModuleBuilder moduleBuilder, IDeviceLogger logger)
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
        /// Unlike the single models, both level sensors stay visible here. Only the hold-off,
        /// close-threshold and hopper-delay settings are hidden.
        /// </summary>
        private void OverrideProperties()
        {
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

            // This model does not override OnCycleCompleted, so cycle completion follows the base
            // behaviour only.
            OverrideProperties();

        }

        #endregion Methods
    }

}
