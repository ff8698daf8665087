/*
 * Script helpers that check whether an HM800 device's second actuator module is connected and
 * raise an invalid-grain-gage error when it is not.
 */
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Python
{
    public static class HM800HelperModule
    {
        #region Methods

        public static bool has_actuator_module_2(HM800Device device)
        {
            return device.ActuatorModule2.ConnectionAvailable;
        }

        /// <summary>
        /// Meant to run before script steps that need the second actuator; returns normally when it
        /// is connected.
        /// </summary>
        public static void validate_actuator_module_2(HM800Device device)
        {
            if (!has_actuator_module_2(device))
            {
                throw new InvalidGrainGageException(ELBELIA.Devices.Properties.Resource.SecondActuatorRequiredInvalidGrainGageErrorMessage);
            }
        }

        #endregion Methods
    }
}
