using ELBELIA.Devices;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.HM800;
using Xunit;

namespace ELBELIA.Tests.Devices.HM800
{
    /// <summary>
    /// The lock a weight tare check takes (AnalogCommandExecutor.CheckWeightTare): weight reads are
    /// refused while it holds, and it expires on its own when the check never completes.
    /// </summary>
    public class CheckWeightTareLockTests
    {
        [Fact]
        public void AnUnansweredCheckFailsWhenItsLockExpiresAndWeightReadsAreFreedAgain()
        {
            var processor = new CommandProcessor(new TraceDeviceLogger("HM800"));
            const int check = (int)AnalogCommandKey.CheckWeightTare, weight = (int)AnalogCommandKey.RetrieveWeight;

            Assert.True(processor.TryLockKey(check, out _, true, 100, weight));
            var result = processor.ExecuteCommand(() => CommandExecutionState.Success, check);
            Assert.False(processor.TryLockKey(weight, out var blocker, check));
            Assert.Equal(check, blocker);

            Assert.True(result.CommandWaitHandle.WaitOne(5000));
            Assert.IsType<DeviceCommandTimedOutException>(result.Exception);
            Assert.True(processor.TryLockKey(weight, out _, check));
        }
    }
}
