using System.Collections.Generic;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Alta.Logging
{
  public class CycleData
  {
    /// <summary>
    /// AdditionalData is never null. A passed dictionary is kept as given, not copied, so later
    /// changes by the caller show here.
    /// </summary>
    public CycleData(Dictionary<IDeviceProperty, object> additionData = null)
    {
      AdditionalData = additionData ?? new Dictionary<IDeviceProperty, object>();
    }

    /// <summary>
    /// All readings start empty until set. This overload fills all four at once.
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

    public Dictionary<IDeviceProperty, object> AdditionalData { get; }

    public bool FlushCycle { get; set; }

    public GrainGageCycleValue Moisture { get; set; }

    public GrainGageCycleValue TestWeight { get; set; }

    public GrainGageCycleValue Weight { get; set; }
  }

  /// <summary>
  /// A cycle reading tagged with its sample number. The number cannot change after construction.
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
  }
}
