/*
 * Builds a SingleH2 whose modules come from SecondH2ModuleBuilder, which gives each module the
 * right prefix format and its own fixed values.
 */
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.Scripting;

namespace ELBELIA.Devices.HM800
{
    public class SingleH2RightBuilder : IHM800Builder
    {
        public HM800Device Build(IDeviceLogger logger, ICanCommunication messageProvider)
        {
            return new SingleH2(new DeviceScriptRunner("h2Left"), new SecondH2ModuleBuilder(messageProvider, logger),
                logger);
        }
    }
}
