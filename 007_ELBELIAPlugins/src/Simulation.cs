/*
 * Simulates a remote Enter press on a grain gage after a delay in milliseconds, on a background
 * task, so the caller returns immediately.
 */
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices;

namespace ELBELIA.Plugins
{
    public static class Simulation
    {
        public static void PressRemoteEnter(IHMGrainGage device, int delay, IDeviceLogger logger)
        {
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(delay);
                device.SimulateRemoteEnter();
            });
        }
    }
}
