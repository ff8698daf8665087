using System;
using System.IO;
using System.Runtime.CompilerServices;
using ELBELIA.Devices;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.HM800.Modules;
using Xunit;

namespace ELBELIA.Tests.Devices.HM800
{
    /// <summary>
    /// The DSP module of an H2 (built by CanH2ModuleBuilder) reads its M2 sensor's firmware version
    /// on the HM800 emulator (010_ELBELIADevicesHM800/Settings/Emulator.xml).
    /// </summary>
    public class DspM2FirmwareReadTests : IDisposable
    {
        private readonly CanCommunication _can;
        private readonly DspModule _dsp;

        public DspM2FirmwareReadTests()
        {
            var logger = new TraceDeviceLogger("HM800");
            _can = new CanCommunication(new NoDeviceChanges(), new CanCommunication.DefaultCanPortProvider(), logger)
            {
                EnableEmulator = true,
                EmulatorDirectory = EmulatorFile(),
            };
            _dsp = (DspModule)new CanH2ModuleBuilder(_can, logger).BuildAnalogModule();
            _can.Enable(new byte[] { 0x20, 0x30, 0x40 });
        }

        public void Dispose() => _can.Disable();

        private static string EmulatorFile([CallerFilePath] string sourceFile = "")
        {
            var dir = new DirectoryInfo(Path.GetDirectoryName(sourceFile));
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "ELBELIA.sln")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "010_ELBELIADevicesHM800", "Settings", "Emulator.xml");
        }

        [Fact]
        public void M2FirmwareReadCompletesWithTheVersionTheSensorInfoReplyCarries()
        {
            var read = _dsp.RetrieveM2FirmwareVersion();

            Assert.True(read.CommandWaitHandle.WaitOne(5000));
            Assert.True(read.CompletedSuccessfully, read.Exception?.Message);
            Assert.Equal(new Version(2, 3, 1), _dsp.M2FirmwareVersion);
        }

        private sealed class NoDeviceChanges : IDeviceChangeNotifier
        {
            public event EventHandler<DeviceChangedEventArgs> DeviceChanged { add { } remove { } }
        }
    }
}
