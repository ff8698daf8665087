/*
 * Builds a SingleH2 with the "h2Left" script runner and modules from the plain CanH2ModuleBuilder,
 * which takes the message provider first.
 */
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.Scripting;

namespace ELBELIA.Devices.HM800
{
    public class SingleH2LeftBuilder : IHM800Builder
    {
        public HM800Device Build(IDeviceLogger logger, ICanCommunication messageProvider)
        {
            return new SingleH2(new DeviceScriptRunner("h2Left"), new CanH2ModuleBuilder(messageProvider, logger),
                logger);
        }
    }
}
