/*
 * Builds a VCGHardwareModule at a given address. When no communication link is passed, it uses a
 * FakeItEasy fake so the module can exist without hardware.
 */
using FakeItEasy;
using ELBELIA.Devices.VCG;

namespace ELBELIA.Samples.Helpers
{
    public class DeviceModuleFactory
    {
        public static VCGHardwareModule CreateVCGModule(byte address, string name, IVCGCommunication communication = null)
        {
            if (communication == null)
            {
                communication = A.Fake<IVCGCommunication>();
            }

            return new VCGHardwareModule(communication, name, address);
        }
    }
}
