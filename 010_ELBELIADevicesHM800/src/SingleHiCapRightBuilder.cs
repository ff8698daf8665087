/*
 * Builds a SingleHiCap driven by the "RightSingleHicap" script runner, with modules from
 * SecondDeviceHandlerHM800ModuleBuilder, whose constructor takes the logger before the message
 * provider.
 */
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.Scripting;

namespace ELBELIA.Devices.HM800
{
    public class SingleHiCapRightBuilder : IHM800Builder
    {
        public HM800Device Build(IDeviceLogger logger, ICanCommunication messageProvider)
        {
            return new SingleHiCap(new DeviceScriptRunner("RightSingleHicap"),
                new SecondDeviceHandlerHM800ModuleBuilder(logger, messageProvider), logger);
        }
    }
}
