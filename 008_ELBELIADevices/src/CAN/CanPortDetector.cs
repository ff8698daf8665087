using System.Linq;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Tells a serial CAN port how to find out that a converter and its bus answer: the packets
    /// it sends and the replies it accepts.
    /// </summary>
    public interface ICanPortDetector
    {
        /// <summary>A node that must answer for the port to count as connected, or null.</summary>
        byte? RequiredNodeId { get; }

        CanFrame CanConverterPingPacket { get; }

        CanFrame BroadcastPingPacket { get; }

        byte CheckConnectionSequenceNumber { get; }

        bool ValidatePingPacket(CanFrame frame);
    }

    /// <summary>
    /// Detector for CANopen buses (VCG): pings like the HM800 converter but takes any frame of the
    /// bus (nodes send heartbeats) as an answer.
    /// </summary>
    public class DefaultCanPortDetector : ICanPortDetector
    {
        public byte? RequiredNodeId => null;

        public CanFrame CanConverterPingPacket => IsoCanFrame.Create(CanFrame.HM800PduFormat, 16, new byte[] { 8, CheckConnectionSequenceNumber });

        public CanFrame BroadcastPingPacket =>
            CanFrame.CreateDataFrames(new CanData(9, CheckConnectionSequenceNumber, CanData.HM800HostAddress, byte.MaxValue, null)).First();

        public byte CheckConnectionSequenceNumber => 0;

        public bool ValidatePingPacket(CanFrame frame)
        {
            return frame != null;
        }
    }
}
