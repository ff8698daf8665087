/*
 * Builds the CAN modules of a second, right-hand HM800 unit; each override passes fixed values and
 * the right prefix format to the matching base helper.
 */
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800
{
    internal class SecondDeviceHandlerHM800ModuleBuilder : CanModuleBuilder
    {
        /// <summary>
        /// Callers pass the logger before the message provider, while the base constructor receives
        /// them in the opposite order.
        /// </summary>
        public SecondDeviceHandlerHM800ModuleBuilder(IDeviceLogger logger, ICanCommunication messageProvider) : base(messageProvider, logger)
        {
        }

        protected override ActuatorModule GetActuatorModule(int number)
        {
            return GetActuatorModule(72, number, Resource.RightPrefixFormat);
        }

        protected override AnalogModule GetAnalogModule()
        {
            return GetAnalogModule(48, 2, Logger, Resource.RightPrefixFormat);
        }

        protected override BDSModule GetBDSModule()
        {
            return GetBDSModule(80, 2, Logger, Resource.RightPrefixFormat);
        }

        protected override ConsoleModule GetConsoleModule()
        {
            return GetConsoleModule(32, 2, Logger, Resource.RightPrefixFormat);
        }
    }
}
