/*
 * Builds the modules of a second, right-hand H2 unit over CAN, passing fixed values and the right
 * prefix format to the base helpers.
 */
using ELBELIA.Devices.HM800.CAN.IO;
using ELBELIA.Devices.HM800.Commands.CAN;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.HM800
{
    internal class SecondH2ModuleBuilder : CanH2ModuleBuilder
    {
        public SecondH2ModuleBuilder(ICanCommunication messageProvider, IDeviceLogger logger)
            : base(messageProvider, logger)
        {
        }

        protected override Modules.DspModule GetDspAnalogModule()
        {
            return BuildDspModule(48, 2, Logger, Resource.RightPrefixFormat);
        }

        protected override Modules.AnalogModule GetAnalogModule()
        {
            // Answers the analog module request with the DSP module from GetDspAnalogModule, so
            // both requests use the same values and prefix.
            return GetDspAnalogModule();
        }

        protected override Modules.ActuatorModule GetActuatorModule(int number)
        {
            return GetActuatorModule(72, number, Resource.RightPrefixFormat);
        }

        protected override Modules.ConsoleModule GetConsoleModule()
        {
            return GetConsoleModule(32, 2, Logger, Resource.RightPrefixFormat);
        }
    }
}
