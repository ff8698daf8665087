/*
 * Tests SerialCanPort against a converter object that serves as both the serial port factory and
 * the port it creates. Text frames written to it are decoded, and encoded reply bytes are queued
 * for the port to read back. Opening probes the line with the detector and fails with IOException
 * when nothing answers. After that, writes travel as encoded lines and replies arrive as
 * CanDataReceived events. A third test feeds ManagedDeviceChangeNotifier from a list the test
 * controls and checks the added and removed notifications.
 */
using System.Collections.Concurrent;
using System.Text;
using ELBELIA.Devices;
using Xunit;

namespace ELBELIA.Tests.Devices.Core
{
    public class SerialCanPortTests
    {
        [Fact]
        public void OpensOnTheAnsweringConverterAndReceivesReplies()
        {
            var converter = new FakeConverter();
            var port = new SerialCanPort("COM7", null, converter, new DefaultCanPortDetector(), new TraceDeviceLogger("test"));
            var received = new BlockingCollection<CanData>();
            // Only replies sent from address 0x30 are collected, so the reply to the node 16 probe
            // during Open is filtered out.
            port.CanDataReceived += (s, e) => { if (e.Data.Sender == 0x30) received.Add(e.Data); };

            port.Open();
            // Sends command 0x7A, sequence 9, from 0 to 0x30, with data 1. The converter answers
            // with 0x7A | 0x80 = 0xFA, the same sequence, sender 0x30 and the data byte 42. The
            // test expects 0 as the Write result.
            var result = port.Write(new CanData(0x7A, 9, 0, 0x30, 1));

            Assert.True(port.IsOpen);
            Assert.Equal("COM7", port.ConnectedPortName);
            Assert.Equal(0, result);
            Assert.True(received.TryTake(out var reply, 2000));
            Assert.Equal((0xFA, (byte)9, (byte)0x30), (reply.CommandId, reply.SequenceNumber, reply.Sender));
            Assert.Equal(new byte[] { 42 }, reply.Data);
            // The address that answered is added to CommunicatingAddresses.
            Assert.Contains((byte)0x30, port.CommunicatingAddresses);
            port.Dispose();
        }

        [Fact]
        public void SilentPortIsNotOpened()
        {
            var converter = new FakeConverter { Silent = true };
            // HM800Detector requires node 16 to answer. With a silent converter and a 100 ms
            // detection timeout, Open throws IOException and leaves the port closed.
            var port = new SerialCanPort("COM7", null, converter, new HM800Detector(), new TraceDeviceLogger("test")) { DetectionTimeout = 100 };

            Assert.Throws<IOException>(() => port.Open());
            Assert.False(port.IsOpen);
        }

        [Fact]
        public void NotifierReportsConvertersPluggedAndUnplugged()
        {
            var ports = new List<string> { "COM1" };
            var changes = new List<DeviceChangedEventArgs>();
            // The delegate supplies the port names the notifier sees, so the test changes the list
            // directly instead of plugging in hardware.
            using var notifier = new ManagedDeviceChangeNotifier(false, new TraceDeviceLogger("test"), () => ports);
            notifier.DeviceChanged += (s, e) => changes.Add(e);

            // Start and Stop raise nothing for the existing COM1. The first Poll reports COM7
            // added, the second reports it removed, and the third, with no change, reports
            // nothing.
            notifier.Start();
            notifier.Stop();
            ports.Add("COM7");
            notifier.Poll();
            ports.Remove("COM7");
            notifier.Poll();
            notifier.Poll();

            Assert.Equal(2, changes.Count);
            Assert.True(changes[0].DeviceAdded && !changes[0].DeviceRemoved);
            Assert.True(changes[1].DeviceRemoved && !changes[1].DeviceAdded);
        }

        /// <summary>
        /// Overrides RequiredNodeId through an explicit interface implementation so that detection
        /// needs node 16 to answer. Everything else comes from DefaultCanPortDetector.
        /// </summary>
        private class HM800Detector : DefaultCanPortDetector, ICanPortDetector
        {
            byte? ICanPortDetector.RequiredNodeId => 16;
        }

        /// <summary>
        /// A serial line CAN converter: answers the ping (command 8 to node 16) and echoes each
        /// HM800 command to a module as its reply (command | 0x80, data 42).
        /// </summary>
        private class FakeConverter : ISerialPortFactory, ISerialPort2
        {
            /// <summary>
            /// Bytes waiting for the host: Write fills this with encoded reply frames and Read
            /// drains it.
            /// </summary>
            private readonly BlockingCollection<byte> _toHost = new BlockingCollection<byte>();

            public bool Silent { get; set; }

            /// <summary>
            /// Returns this same instance as the port and records the requested name, so the port
            /// SerialCanPort opens is this converter.
            /// </summary>
            public ISerialPort2 Create(string portName, int baudRate, IDeviceLogger logger)
            {
                PortName = portName;
                return this;
            }

            public event EventHandler<SerialErrorReceivedEventArgs2> ErrorReceived;
            public event EventHandler<SerialPinChangedEventArgs2> PinChanged;
            public string PortName { get; set; }
            public int BaudRate { get; set; }
            public int ReadTimeout { get; set; }
            public int WriteTimeout { get; set; }
            public int BytesToRead => _toHost.Count;
            public bool IsOpen { get; private set; }
            public void Open() => IsOpen = true;
            public void Close() => IsOpen = false;
            public void Dispose() => IsOpen = false;

            /// <summary>
            /// Blocks up to ReadTimeout for the first byte and throws TimeoutException if none
            /// arrives. It then takes, without waiting, whatever else is already queued, up to
            /// count bytes.
            /// </summary>
            public int Read(byte[] buffer, int offset, int count)
            {
                if (!_toHost.TryTake(out var first, ReadTimeout))
                    throw new TimeoutException();
                buffer[offset] = first;
                var read = 1;
                while (read < count && _toHost.TryTake(out var next))
                    buffer[offset + read++] = next;
                return read;
            }

            public void Write(byte[] data, int offset, int length) => Write(Encoding.ASCII.GetString(data, offset, length));

            /// <summary>
            /// Frames are separated by carriage returns. No reply is produced for a line that does
            /// not decode, for a frame that is not an HM800 frame, or for any frame while Silent is
            /// set.
            /// </summary>
            public void Write(string text)
            {
                foreach (var line in text.Split('\r'))
                {
                    var frame = SerialCanPort.DecodeFrame(line);
                    if (frame == null || Silent || !frame.IsHM800Frame)
                        continue;

                    var command = frame.ToCanData();
                    // The reply copies the sequence number and uses the command's receiver as its
                    // sender, addressed to 0. The test's received filter relies on that sender.
                    var reply = command.Receiver == 16
                        ? new CanData((byte)(command.CommandId | 0x80), command.SequenceNumber, 16, 0)
                        : new CanData((byte)(command.CommandId | 0x80), command.SequenceNumber, command.Receiver, 0, 42);
                    // A reply may span several CAN frames. Each frame is encoded back to text and
                    // queued byte by byte.
                    foreach (var replyFrame in CanFrame.CreateDataFrames(reply))
                        foreach (var b in Encoding.ASCII.GetBytes(SerialCanPort.EncodeFrame(replyFrame)))
                            _toHost.Add(b);
                }
            }
        }
    }
}
