using System.Collections.Generic;
using ELBELIA.Devices;

namespace ELBELIA.Alta.Logging
{
  /// <summary>
  /// The readings of one sub-cycle of a cycle (a sub-sample, numbered within its cycle).
  /// </summary>
  public class SubCycleData : SubSampleData
  {
    public SubCycleData(GrainGageCycleValue weight, GrainGageCycleValue moisture, GrainGageCycleValue testWeight,
      int cycleNumber, bool isFlush, int subCycleNumber, IReadOnlyList<DataSourceCycleValue> additionalData)
      : base(weight, moisture, testWeight, cycleNumber, isFlush, subCycleNumber, additionalData)
    {
    }

    public int SubCycleNumber => SampleNumber;
  }
}
