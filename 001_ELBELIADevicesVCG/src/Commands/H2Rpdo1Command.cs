/*
 * Reads tare values from an H2 grain gage in a fixed order. The three moisture-sensor tare values
 * are read first, then whatever the base Rpdo1Command reads, then level-sensor tares, but only for
 * Twin and Triple gage types.
 */
using static ELBELIA.Devices.VCG.VCG;
using JS.Common;
using System.Threading.Tasks;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices.VCG.Commands
{
    public class H2Rpdo1Command : Rpdo1Command
    {
        private readonly IH2GrainGage _h2;
        public H2Rpdo1Command(
            IH2GrainGage grainGageDevice
        ) : base(grainGageDevice)
        {
            _h2 = grainGageDevice;
        }

        /// <summary>
        /// Each read is awaited before the next one starts, so requests go out one at a time. A
        /// Twin gage reads the left and right level tares, and a Triple also reads the second right
        /// one.
        /// </summary>
        public override async Task RetrieveTareValuesAsync()
        {
            await _h2.Commands.MoistureSensor.ReadAsync(Sdo.MoistureSensor.MoistureTareVoltage);
            await _h2.Commands.MoistureSensor.ReadAsync(Sdo.MoistureSensor.MoistureTareFrequency);
            await _h2.Commands.MoistureSensor.ReadAsync(Sdo.MoistureSensor.MoistureTareVp);

            await base.RetrieveTareValuesAsync();

            if (_h2.GrainGageType == GrainGageType.Triple || _h2.GrainGageType == GrainGageType.Twin)
            {
                // Level Sensor reads
                await _h2.Commands.LevelSensor.ReadAsync(Sdo.LevelSensor.LeftLevelDetectTare);
                await _h2.Commands.LevelSensor.ReadAsync(Sdo.LevelSensor.RightLevelDetectTare);
                if (_h2.GrainGageType == GrainGageType.Triple)
                    await _h2.Commands.LevelSensor.ReadAsync(Sdo.LevelSensor.Right2LevelDetectTare);
            }
        }
    }
}
