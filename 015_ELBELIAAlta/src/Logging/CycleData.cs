/*
 * Holds the grain gage readings for one cycle (weight, moisture and test weight) along with a
 * flush flag, a cycle number and the values of other data sources. SubSampleData adds a sample
 * number on top. Constructors either take ready-made additional values or wrap a property-to-value
 * dictionary. In every constructor, a null additional list or dictionary becomes an empty one.
 */
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Alta.Logging
{
  public class CycleData
  {
    /// <summary>
    /// AdditionalData is never null; each entry of a passed dictionary becomes one value.
    /// </summary>
    public CycleData(Dictionary<IDeviceProperty, object> additionData = null)
    {
      // Each pair becomes a value holding a capture of that property and value, with an empty
      // dictionary of its own.
      AdditionalData = (additionData ?? new Dictionary<IDeviceProperty, object>())
        .Select(p => new DataSourceCycleValue(new DevicePropertyValueCapture(p.Key, p.Value), new Dictionary<IDeviceProperty, object>())).ToList();
    }

    public CycleData(GrainGageCycleValue weight, GrainGageCycleValue moisture, GrainGageCycleValue testWeight,
      int cycleNumber, bool isFlush, IReadOnlyList<DataSourceCycleValue> additionalData)
    {
      Weight = weight;
      Moisture = moisture;
      TestWeight = testWeight;
      CycleNumber = cycleNumber;
      FlushCycle = isFlush;
      AdditionalData = additionalData ?? new List<DataSourceCycleValue>();
    }

    /// <summary>
    /// Chaining to the dictionary constructor leaves CycleNumber at 0, as this overload takes no
    /// cycle number.
    /// </summary>
    public CycleData(GrainGageCycleValue weight, GrainGageCycleValue moisture, GrainGageCycleValue testWeight,
      bool flushCycle,
      Dictionary<IDeviceProperty, object> additionalData = null)
      : this(additionalData)
    {
      Weight = weight;
      Moisture = moisture;
      TestWeight = testWeight;
      FlushCycle = flushCycle;
    }

    public IReadOnlyList<DataSourceCycleValue> AdditionalData { get; }

    public int CycleNumber { get; }

    public bool FlushCycle { get; set; }

    /// <summary>
    /// Read-only mirror of FlushCycle.
    /// </summary>
    public bool IsFlush => FlushCycle;

    public GrainGageCycleValue Moisture { get; set; }

    public GrainGageCycleValue TestWeight { get; set; }

    public GrainGageCycleValue Weight { get; set; }
  }

  /// <summary>
  /// Cycle data for one subsample; its dictionary overload likewise leaves CycleNumber at 0.
  /// </summary>
  public class SubSampleData : CycleData
  {
    public int SampleNumber { get; }
    public SubSampleData(GrainGageCycleValue weight, GrainGageCycleValue moisture, GrainGageCycleValue testWeight,
                   bool flushCycle, int sampleNumber, Dictionary<IDeviceProperty, object> additionalData)
      : base(weight, moisture, testWeight, flushCycle, additionalData)
    {
      SampleNumber = sampleNumber;
    }

    public SubSampleData(GrainGageCycleValue weight, GrainGageCycleValue moisture, GrainGageCycleValue testWeight,
                   int cycleNumber, bool isFlush, int sampleNumber, IReadOnlyList<DataSourceCycleValue> additionalData)
      : base(weight, moisture, testWeight, cycleNumber, isFlush, additionalData)
    {
      SampleNumber = sampleNumber;
    }
  }
}
