using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    /// <summary>
    /// An aggregator that keeps the readings of each sub-cycle of a cycle.
    /// </summary>
    public interface ISubCycleGrainMeasurementAggregator : IGrainMeasurementAggregator
    {
        GrainGageCycleValue GetSubCycleWeightData(int observer, int cycle, int subCycle);

        GrainGageCycleValue GetSubCycleMoistureData(int observer, int cycle, int subCycle);

        GrainGageCycleValue GetSubCycleTestWeightData(int observer, int cycle, int subCycle);

        /// <summary>The value a property had in the given plot, cycle or sub-cycle of an observer; null when none was read.</summary>
        object GetValue(IDeviceProperty property, int observer, GrainGageDataType dataType, int count);
    }
}
