using ELBELIA.Devices;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.HM800;
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.Scripting;
using ELBELIA.Tests.Plugins;
using Xunit;

namespace ELBELIA.Tests.DevicePlugins;

/// <summary>
/// The HM800 plugin's calibrations: the calibrator classes of the device's calibration scripts.
/// </summary>
public sealed class HM800CalibrationTests : IDisposable
{
    private readonly string _deviceRoot = Directory.CreateTempSubdirectory("hm800cal").FullName;

    public void Dispose() => Directory.Delete(_deviceRoot, true);

    private static SingleHiCap NewDevice()
    {
        var logger = new TraceDeviceLogger("HM800");
        var can = new CanCommunication(Fake<IDeviceChangeNotifier>.Create(), new CanCommunication.DefaultCanPortProvider(), logger);
        return new SingleHiCap(new DeviceScriptRunner("Single HiCap"), new CanModuleBuilder(can, logger), logger);
    }

    [Fact]
    public void A_calibration_script_in_the_device_root_becomes_a_calibrator_and_a_missing_one_is_left_out()
    {
        Directory.CreateDirectory(Path.Combine(_deviceRoot, "Calibration"));
        File.WriteAllText(Path.Combine(_deviceRoot, "Calibration", "SMCalibrator.py"),
            "class EmptyBucketState(CalibrationState):\n" +
            "    def __init__(self):\n" +
            "        self.Message = device.Name + ': empty the bucket'\n" +
            "    CanTransition = property(lambda self: False)\n" +
            "    def Transition(self):\n" +
            "        return None\n" +
            "\n" +
            "class SMCalibrator(object):\n" +
            "    TareOnCompletion = True\n" +
            "    def StartCalibration(self):\n" +
            "        return EmptyBucketState()\n" +
            "    def CancelCalibration(self):\n" +
            "        pass\n" +
            "    def CompleteCalibration(self):\n" +
            "        pass\n");
        var device = NewDevice();

        var provider = new HM800CalibratorProvider(device, device.Logger, _deviceRoot,
            CalibrationConfigurations.AnalogSMCalibration, CalibrationConfigurations.HiCapWeightCalibration);

        var calibrator = Assert.Single(provider.Calibrators);
        Assert.Equal(CalibrationConfigurations.AnalogSMCalibration.Item3, calibrator.Name);
        Assert.True(calibrator.TareOnCompletion);
        Assert.False(calibrator.Advanced);
        var state = calibrator.StartCalibration();
        Assert.Equal(device.Name + ": empty the bucket", state.Message);
        Assert.False(state.CanTransition);
    }
}
