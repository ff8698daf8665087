using ELBELIA.Devices.HM800;
using ELBELIA.Devices.HM800.Modules;
using System.Threading.Tasks;
using System.Threading;

namespace ELBELIA.Devices.HM800
{
    /// <summary>
    /// Static Class containing methods to simulate responses received from the sampler
    /// </summary>
    public static class HM800Simulation
    {
        /// <summary>
        /// Simulates a level detect trip Classic HM800 Sys only.
        /// </summary>
        /// <param name="device">Sampler device using the Classic HM800 Analog Module</param>
        /// <param name="startDelay">Delay from the start of the application to the level detect trip.</param>
        /// <param name="closeDelay">Delay from the level detect trip to the level return.</param>
        /// <param name="logger">Test logger.</param>
        public static void OverrideClassicLevelDetect(HM800Device device, int startDelay, int closeDelay, IDeviceLogger logger)
        {
            // Runs on a pool thread so the caller is not blocked by the sleeps; exceptions stay
            // inside the task and are not observed.
            Task.Factory.StartNew(
                () =>
                {
                    //Wait at least long enough for the analog to report it's valid.
                    Thread.Sleep(startDelay);
                    // Puts the threshold 100 below the left tare so that the level reads as
                    // tripped.
                    device.AnalogModule.CommandExecutor.AnalogCommands.SetLevelDetectThreshold(device.AnalogModule.LeftLevelTare - 100, 0, 0, TripTrigger.Left);

                    //Wait and then send the level detect threshold again.
                    Thread.Sleep(closeDelay);
                    // Restores the threshold to the left tare plus the configured left threshold
                    // after closeDelay so that the level returns.
                    device.AnalogModule.CommandExecutor.AnalogCommands.SetLevelDetectThreshold(device.AnalogModule.LeftLevelTare + device.AnalogModule.LeftLevelThreshold, 0, 0, TripTrigger.Left);
                },
                CancellationToken.None,
                TaskCreationOptions.None,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Simulates a level detect trip HM800 used for UADAS
        /// </summary>
        /// <param name="device">Sampler device.</param>
        /// <param name="delay">Delay from the start of the simulation program to the following level detect trip message.</param>
        /// <param name="logger">Test logger.</param>
        public static void TripLevelDetects(HM800Device device, int delay, IDeviceLogger logger)
        {
            Task.Factory.StartNew(
                () =>
                {
                    Thread.Sleep(delay);

                    // Four bytes: the left level big-endian in bytes 0 to 1 and the right level in
                    // bytes 2 to 3. If no branch below fills it, all zeros are parsed.
                    var level = new byte[4];

                    //Trip only Left level detect
                    if (device.TotalObservers == 1)
                    {
                        logger.Info("Setting up level detect simulation for single observer.");

                        // For HCEMS, set the level for the left analog module
                        if (device is SingleBdsHiCap || device is SingleHiCap)
                        {
                            // Tare plus threshold plus one lies just past the trip point. For
                            // example, tare 1000 and threshold 200 give 1201. The cast to ushort
                            // wraps values above 65535.
                            EndianAwareBitConverter.GetBytes(
                                (ushort)(device.AnalogModule.LeftLevelTare + device.AnalogModule.LeftLevelThreshold + 1),
                                Endianness.Big).CopyTo(level, 0);
                            // The right level stays at its tare, so only the left detect trips.
                            EndianAwareBitConverter.GetBytes((ushort)device.AnalogModule.RightLevelTare, Endianness.Big).CopyTo(level, 2);
                        }
                    }
                    //trip both trips
                    else if (device.TotalObservers == 2)
                    {
                        logger.Info("Setting up level detect simulation for twin observer.");
                        EndianAwareBitConverter.GetBytes(
                            (ushort)(device.AnalogModule.LeftLevelTare + device.AnalogModule.LeftLevelThreshold + 1),
                            Endianness.Big).CopyTo(level, 0);

                        EndianAwareBitConverter.GetBytes(
                            (ushort)(device.AnalogModule.RightLevelTare + device.AnalogModule.RightLevelThreshold + 1),
                            Endianness.Big).CopyTo(level, 2);
                    }

                    logger.Info("Simulating level detect trip.");
                    // The buffer is fed to the parser as if command 124 had arrived from the
                    // sampler, so the normal incoming-message handling runs.
                    device.AnalogModule.CommandExecutor.Parse((short)124, false, level);

                });
        }
    }
}
