/*
 * Holds the CAN address constants of the known module types and predicates that classify an
 * address. Each predicate compares the GetHighNibble value of the address with that of one
 * reference constant.
 */
using System;

namespace ELBELIA.Devices.HM800.Modules
{
    public static class HM800ModuleAddresses
    {
        public const byte Actuator1 = 0x40;
        public const byte Actuator2 = 0x41;
        public const byte Analog = 0x30;
        public const byte BDSHybrid = 0x50;
        public const byte CanConverter = 0x10;
        public const byte Console = 0x20;
        /// <summary>
        /// Analog and DspAnalog are both 0x30, so IsAnalogModule and IsDspAnalogModule always give
        /// the same answer.
        /// </summary>
        public const byte DspAnalog = 0x30;

        public static bool IsAnalogModule(byte moduleAddress)
        {
            return moduleAddress.GetHighNibble() == Analog.GetHighNibble();
        }

        public static bool IsDspAnalogModule(byte moduleAddress)
        {
            return moduleAddress.GetHighNibble() == DspAnalog.GetHighNibble();
        }

        public static bool IsConsoleModule(byte moduleAddress)
        {
            return moduleAddress.GetHighNibble() == Console.GetHighNibble();
        }

        public static bool IsActuatorModule(byte moduleAddress)
        {
            // Actuator1 is the only reference used here. Actuator2 is not consulted.
            return moduleAddress.GetHighNibble() == Actuator1.GetHighNibble();
        }

        public static bool IsBDSModule(byte moduleAddress)
        {
            return moduleAddress.GetHighNibble() == BDSHybrid.GetHighNibble();
        }
    }
}
