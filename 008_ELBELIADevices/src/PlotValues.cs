using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    /// <summary>
    /// A value of a data source for a plot, with its units and the values of its dependencies.
    /// </summary>
    public class PlotValue
    {
        public PlotValue(object value, DevicePropertyUnits units)
        {
            Value = value;
            Units = units ?? DevicePropertyUnits.None;
        }

        public object Value { get; protected set; }

        public DevicePropertyUnits Units { get; }

        public Dictionary<IDeviceProperty, object> DependencyValues { get; } = new Dictionary<IDeviceProperty, object>();

        public override string ToString() => Convert.ToString(Value);
    }

    /// <summary>
    /// A value of a data source for one cycle.
    /// </summary>
    public class CycleValue : PlotValue
    {
        public CycleValue(object value, DevicePropertyUnits units)
            : base(value, units)
        {
        }
    }

    /// <summary>A numeric grain gage value of a plot (null when none was measured).</summary>
    public class GrainGagePlotValue : PlotValue
    {
        public GrainGagePlotValue(double? value, DevicePropertyUnits units)
            : base(value, units)
        {
        }

        public double? Data => (double?)Value;

        /// <summary>The value, NaN when none was measured.</summary>
        public double GrainGageValue => Data ?? double.NaN;

        /// <summary>Lets callers await an aggregator result as they await asynchronous ones.</summary>
        public ConfiguredValueTaskAwaitable<GrainGagePlotValue> ConfigureAwait(bool continueOnCapturedContext) => new ValueTask<GrainGagePlotValue>(this).ConfigureAwait(continueOnCapturedContext);
    }

    /// <summary>A numeric grain gage value of a cycle (null when none was measured).</summary>
    public class GrainGageCycleValue : CycleValue
    {
        public GrainGageCycleValue(double? value, DevicePropertyUnits units)
            : base(value, units)
        {
        }

        public double? Data => (double?)Value;

        public double GrainGageValue => Data ?? double.NaN;

        /// <summary>Lets callers await an aggregator result as they await asynchronous ones.</summary>
        public ConfiguredValueTaskAwaitable<GrainGageCycleValue> ConfigureAwait(bool continueOnCapturedContext) => new ValueTask<GrainGageCycleValue>(this).ConfigureAwait(continueOnCapturedContext);

        /// <summary>Whether the cycle reached the minimum weight; null when unknown.</summary>
        public bool? MinimumWeightSatisfied { get; set; }
    }

    /// <summary>
    /// The readings of a plot, cycle or sub-cycle handed to grain gage attachments.
    /// </summary>
    public class GrainGageCycleData : EventArgs
    {
        public GrainGageCycleData(double? weight, double? moisture, double? testWeight, int observer, bool isFlush,
            GrainGageDataType dataType, int count, double? emMoisture = null)
        {
            Weight = weight;
            Moisture = moisture;
            TestWeight = testWeight;
            EmMoisture = emMoisture;
            Observer = observer;
            IsFlush = isFlush;
            DataType = dataType;
            Count = count;
        }

        public double? Weight { get; }

        public double? Moisture { get; }

        public double? TestWeight { get; }

        public double? EmMoisture { get; }

        public int Observer { get; }

        public bool IsFlush { get; }

        public GrainGageDataType DataType { get; }

        /// <summary>The plot, cycle or sub-cycle number.</summary>
        public int Count { get; }
    }
}
