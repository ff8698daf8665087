using ELBELIA.Devices;
using ELBELIA.Alta.Storage.Map;

namespace ELBELIA.Alta.Logging
{
  /// <summary>
  /// Raised after a sub-cycle's data has been saved; it is also the sub-sample notice older
  /// listeners take.
  /// </summary>
  public class SubCycleDataSavedEventArgs : SubSampleDataSavedEventArgs
  {
    public SubCycleDataSavedEventArgs(DataPosition plot, int observer, int cycleNumber, int subCycleNumber, bool isFlush, SubCycleData subCycleData)
      : base(plot, observer, cycleNumber, subCycleNumber, isFlush, subCycleData)
    {
      SubCycleData = subCycleData;
    }

    public SubCycleData SubCycleData { get; }
  }
}
