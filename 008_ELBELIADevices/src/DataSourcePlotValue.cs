using System.Collections.Generic;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    /// <summary>
    /// A plot value read from a device data source, with the values of its dependencies.
    /// </summary>
    public class DataSourcePlotValue : PlotValue
    {
        public DataSourcePlotValue(DevicePropertyValueCapture capture, IEnumerable<KeyValuePair<IDeviceProperty, object>> dependencyValues)
            : base(capture.Value, capture.Property?.DevicePropertyUnits)
        {
            Capture = capture;
            foreach (var dependency in dependencyValues ?? new Dictionary<IDeviceProperty, object>())
            {
                DependencyValues[dependency.Key] = dependency.Value;
            }
        }

        public DevicePropertyValueCapture Capture { get; }

        /// <summary>The data source, as readers of plot data's additional values name it.</summary>
        public IDeviceProperty Key => Capture.Property;

        public static DataSourcePlotValue WithoutDependencies(DevicePropertyValueCapture capture) => new DataSourcePlotValue(capture, null);
    }
}
