using System.Collections.Generic;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    /// <summary>
    /// A cycle value read from a device data source, with the values of its dependencies.
    /// </summary>
    public class DataSourceCycleValue : CycleValue
    {
        public DataSourceCycleValue(DevicePropertyValueCapture capture, IEnumerable<KeyValuePair<IDeviceProperty, object>> dependencyValues)
            : base(capture.Value, capture.Property?.DevicePropertyUnits)
        {
            Capture = capture;
            foreach (var dependency in dependencyValues ?? new Dictionary<IDeviceProperty, object>())
            {
                DependencyValues[dependency.Key] = dependency.Value;
            }
        }

        public DataSourceCycleValue(DevicePropertyValueCapture capture, IReadOnlyDictionary<DevicePropertyIdentifier, DevicePropertyValueCapture> dependencyValues)
            : this(capture, (IEnumerable<KeyValuePair<IDeviceProperty, object>>)null)
        {
            foreach (var dependency in dependencyValues)
            {
                DependencyValues[dependency.Value.Property] = dependency.Value.Value;
            }
        }

        public DevicePropertyValueCapture Capture { get; }

        /// <summary>The data source, as readers of cycle data's additional values name it.</summary>
        public IDeviceProperty Key => Capture.Property;
    }
}
