using System;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    /// EventArgument object for cycle startup and cycle complete device events
    /// </summary>
    public class VCGCycleEventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="observer">Observer number</param>
        /// <param name="isFlush">true if event occured for flush</param>
        /// <param name="type">GrainGage type this event occured on</param>
        /// <param name="isStart">true if device has just started this cycle</param>
        public VCGCycleEventArgs(int observer, bool isFlush, GrainGageDataType type, bool isStart)
        {
            // Values are stored as given; no check ties IsFlush or IsStart to Type, so any
            // combination can be reported.
            Observer = observer;
            IsFlush = isFlush;
            Type = type;
            IsStart = isStart;
        }

        /// <summary>
        /// The type of cycle this event is for cycle or overflow
        /// </summary>
        public GrainGageDataType Type { get; }

        /// <summary>
        /// True if device has just started this cycle
        /// </summary>
        public bool IsStart { get; }

        /// <summary>
        /// The observer number
        /// </summary>
        public int Observer { get; }

        /// <summary>
        /// True if this is a flush cycle
        /// </summary>
        public bool IsFlush { get; }
    }
}
