/*
 * Round-trips CAN messages through framing, the serial text form and parsing. The first test
 * splits an HM800 command into frames, encodes each as text, strips the carriage return, decodes
 * it and feeds the result to IsoCanMessageAssembler, which yields a message only once its last
 * frame arrives. The other tests build CANopen SDO, PDO and heartbeat frames and check what
 * ToCanData reads back from the identifier and bytes.
 */
using ELBELIA.Devices;
using Xunit;

namespace ELBELIA.Tests.Devices.Core
{
    public class CanFrameTests
    {
        [Fact]
        public void HM800CommandRoundTripsThroughItsFrames()
        {
            // A two-byte command; the constructor arguments are command id, sequence number,
            // sender, receiver and data, as the assertions below read them back.
            var shortCommand = new CanData(0x7A, 5, 0, 0x30, 1, 2);
            // Twelve data bytes, which need three frames.
            var longCommand = new CanData(0x04, 6, 0, 0x30, Enumerable.Range(1, 12).Select(i => (byte)i).ToArray());

            var shortFrames = CanFrame.CreateDataFrames(shortCommand).ToList();
            var longFrames = CanFrame.CreateDataFrames(longCommand).ToList();
            var assembler = new IsoCanMessageAssembler();
            // Frames go through the text encoding and back before assembly, so both directions of
            // SerialCanPort are checked; partial messages map to null and are dropped.
            var received = shortFrames.Concat(longFrames)
                .Select(f => SerialCanPort.DecodeFrame(SerialCanPort.EncodeFrame(f).TrimEnd('\r')))
                .Select(f => assembler.TryAdd(f, out var d) ? d : null)
                .Where(d => d != null)
                .ToList();

            Assert.Equal("T18EF30004", SerialCanPort.EncodeFrame(shortFrames.Single()).Substring(0, 10));
            Assert.Equal(3, longFrames.Count);
            Assert.Equal(2, received.Count);
            Assert.Equal((0x7A, (byte)5, (byte)0, (byte)0x30), (received[0].CommandId, received[0].SequenceNumber, received[0].Sender, received[0].Receiver));
            Assert.Equal(new byte[] { 1, 2 }, received[0].Data);
            // For a command the slave address is its receiver, 0x30; for the SDO response below it
            // is the sender.
            Assert.Equal(0x30, received[0].GetSlaveCanAddress());
            Assert.Equal((0x04, (byte)6), (received[1].CommandId, received[1].SequenceNumber));
            Assert.Equal(longCommand.Data, received[1].Data);
        }

        [Fact]
        public void SdoRequestAndResponseRoundTrip()
        {
            var request = CanData.CreateSdoRequest(true, 0x5130, 3, new byte[] { 0x34, 0x12 }, 0x32);
            var frame = CanFrame.CreateDataFrames(request).Single();
            var parsed = frame.ToCanData();

            // 0x632 is the CANopen SDO request identifier 0x600 plus node 0x32; 0x2B is the
            // CANopen command byte for an expedited download of two bytes.
            Assert.Equal(0x632u, frame.Id);
            Assert.Equal(0x2B, frame.Data[0]);
            Assert.Equal(PacketType.Sdo, parsed.PacketType);
            Assert.Equal(CanOpenSdoCommandSpecifiers.DownloadRequest, parsed.CommandSpecifier);
            Assert.Equal((short)0x5130, parsed.GetUniversalCommandId());
            Assert.Equal(3, parsed.SubIndex);
            Assert.Equal(new byte[] { 0x34, 0x12 }, parsed.Data);

            var response = CanData.CreateSdoResponse(CanOpenSdoCommandSpecifiers.UploadAcknowledgement, 0x3001, 2, 0x32, 0, new byte[] { 7 });
            // The response also round-trips through the serial text form before parsing.
            var parsedResponse = SerialCanPort.DecodeFrame(SerialCanPort.EncodeFrame(CanFrame.CreateDataFrames(response).Single()).TrimEnd('\r')).ToCanData();

            // An upload acknowledgement is expected to parse back as ReadResponse.
            Assert.Equal(CanOpenSdoCommandSpecifiers.ReadResponse, parsedResponse.CommandSpecifier);
            Assert.Equal(0x32, parsedResponse.Sender);
            Assert.Equal(0x32, parsedResponse.GetSlaveCanAddress());
            Assert.Equal(new byte[] { 7 }, parsedResponse.Data);
        }

        [Fact]
        public void PdoAndHeartbeatAreTold()
        {
            // By CANopen identifier ranges, 0x4B0 is 0x480 (TPDO4) plus node 0x30 and 0x734 is
            // 0x700 (heartbeat) plus node 0x34, which is what the sender assertions expect.
            var pdo = new CanFrame(0x4B0, false, new byte[] { 0x80, 1, 2, 3, 4, 5, 6, 7 }).ToCanData();
            var heartbeat = new CanFrame(0x734, false, new byte[] { 5 }).ToCanData();

            Assert.Equal(PacketType.Tpdo4, pdo.PacketType);
            Assert.Equal(0x80, pdo.Index);
            Assert.Equal(0x30, pdo.Sender);
            Assert.Equal(PacketType.NodeMonitoring, heartbeat.PacketType);
            Assert.Equal(0x34, heartbeat.Sender);
            Assert.False(CanOpen.PacketTypeHasReply(pdo.PacketType));
        }
    }
}
