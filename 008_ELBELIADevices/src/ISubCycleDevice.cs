using System;

namespace ELBELIA.Devices
{
    /// <summary>
    /// A plot collector that splits each cycle into sub-cycles and reports each one completed.
    /// </summary>
    public interface ISubCycleDevice
    {
        int MaxSubCycleCount { get; }

        event EventHandler<SubCycleEventArgs> SubCycleCompleted;
    }
}
