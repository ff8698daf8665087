/*
 * Describes how an HM800 is found on a CAN port. Node 16 is required, and two pings are offered:
 * an ISO frame to 16 with command 8, and a broadcast data frame with command 9 from the host
 * address. Both carry sequence number 0, and ValidatePingPacket recognises the replies.
 */
using System.Linq;

namespace ELBELIA.Devices.HM800.CAN.IO
{
	public class HM800CanPortDetector : ICanPortDetector
	{
		private const byte ReservedSequenceNumber = 0;

		public byte? RequiredNodeId
		{
			get { return (byte)16; }
		}

		public CanFrame CanConverterPingPacket
		{
			get
			{
				return IsoCanFrame.Create(239, 16, new byte[] { 8, CheckConnectionSequenceNumber });
			}
		}

		public CanFrame BroadcastPingPacket
		{
			get
			{
				return CanFrame.CreateDataFrames(new CanData(9, CheckConnectionSequenceNumber, CanData.HM800HostAddress, byte.MaxValue, null)).First();
			}
		}

		public byte CheckConnectionSequenceNumber
		{
			get { return 0; }
		}

		/// <summary>
		/// The top bit of byte 0 is masked off, so 0x08 and 0x88 both match. A command 8 reply must
		/// not be CANopen, and a command 9 reply needs more than two data bytes.
		/// </summary>
		public bool ValidatePingPacket(CanFrame frame)
		{
			if ((frame.Data[0] & 0x7F) == 8 && frame.Data[1] == CheckConnectionSequenceNumber && !frame.IsCanOpen)
				return true;

			if (frame.Data.Length > 2 && (frame.Data[0] & 0x7F) == 9 && frame.Data[1] == CheckConnectionSequenceNumber)
				return true;

			return false;
		}
	}
}
