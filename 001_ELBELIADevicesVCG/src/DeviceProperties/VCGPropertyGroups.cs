/*
 * Provides the property groupings. The two diagnostics groupings are built on first read and
 * cached in private fields, while SystemSettings is created once when the type initialises. All
 * three use "System" as their key.
 */
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.VCG.Properties;

namespace ELBELIA.Devices.VCG.DeviceProperties
{
    internal static class VCGPropertyGroups
    {
        private static DevicePropertyGrouping _systemGrouping;
        private static DevicePropertyGrouping _grainGageSystemGroup;

        /// <summary>
        /// The ?? assignment builds the grouping only while the field is null, so every later read
        /// returns the same object.
        /// </summary>
        internal static DevicePropertyGrouping SystemDiagnosticsGroup =>
            _systemGrouping ?? (_systemGrouping = new DevicePropertyGrouping("System",
                Resources.VCGPropertyGroups_SystemDiagnosticsGroup_Health, 5)
            {
                CategoryDisplayName = Resource.HM800Module_HM800Module_Health,
                GroupDisplayName = Resource.HM800Module_HM800Module_Health
            });

        internal static DevicePropertyGrouping GrainGageSystemDiagnostics =>
            _grainGageSystemGroup ?? (_grainGageSystemGroup = new DevicePropertyGrouping("System", "System", 5)
            {
                CategoryDisplayName = "VCG",
                GroupDisplayName = "VCG"
            });

        public static DevicePropertyGrouping SystemSettings { get; } = new DevicePropertyGrouping("System", "System", -1, -1)
        {
            GroupDisplayName = Resource.System
        };
    }
}
