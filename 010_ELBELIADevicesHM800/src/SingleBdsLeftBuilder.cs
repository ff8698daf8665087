/*
 * Builds a SingleBdsHiCap driven by the "bds" script runner, with modules from the plain
 * CanModuleBuilder, which takes the message provider first.
 */
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.Scripting;

namespace ELBELIA.Devices.HM800
{
    public class SingleBdsLeftBuilder : IHM800Builder
    {
        public HM800Device Build(IDeviceLogger logger, ICanCommunication messageProvider)
        {
            return new SingleBdsHiCap(new DeviceScriptRunner("bds"),
                new CanModuleBuilder(messageProvider, logger), logger);
        }
    }
}
