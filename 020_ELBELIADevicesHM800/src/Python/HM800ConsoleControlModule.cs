using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Python
{
    /// <summary>
    /// Python library module for user control device.
    /// </summary>
    /// <remarks>
    /// <para><b>Summary</b></para>
    /// <para>
    /// Controls the idle, undercatch, overcatch, abort and accept light, and the actuator setup.
    /// </para>
    /// <para><b>Usage Constraints</b></para>
    /// <para>
    /// None.
    /// </para>
    /// </remarks>
    public static class HM800ConsoleControlModule
    {
        #region Enumerations

        /// <summary>
        /// Turns the stop/go solid or blinking.
        /// </summary>
        public const int BLINKING = 0;

        /// <summary>
        /// Full bright.
        /// </summary>
        public const int FULL = 255;

        /// <summary>
        /// Green stop/go light.
        /// </summary>
        public const int GREEN = 1;

        /// <summary>
        /// Half bright.
        /// </summary>
        public const int HALF = 127;

        /// <summary>
        /// Turn off.
        /// </summary>
        public const int OFF = 0;

        /// <summary>
        /// Quarter bright.
        /// </summary>
        public const int QUARTER = 63;

        /// <summary>
        /// Red stop/go light.
        /// </summary>
        public const int RED = 0;

        /// <summary>
        /// Turns the stop/go solid.
        /// </summary>
        public const int SOLID = 1;

        /// <summary>
        /// The value to use to repond to output blink vale.
        /// </summary>
        public const int STARTUP = 5;

        #endregion Enumerations

        /// <summary>
        /// Console control for the H800.
        /// </summary>
        public class ConsoleControl : HM800ControlBase<HM800Device>
        {
            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="ConsoleControl"/> class.
            /// </summary>
            /// <param name="device">The HM800 device.</param>
            /// <param name="logger">Logger for the device.</param>
            public ConsoleControl(HM800Device device, IDeviceLogger logger)
                : base(device, logger)
            {
            }

            #endregion Constructors

            #region Other Methods

            /// <summary>
            /// Retrieves the switch status.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void retrieve_switch_status(int timeout = 5000)
            {
                // Reads the front panel switch state; the result is delivered through the command
                // result, not returned to the script.
                Execute(() => { Logger.Info("Retrieving the switch status for the front panel"); return Device.ConsoleModule.RetrieveSwitchStatus(); }, timeout);
            }

            /// <summary>
            /// Sets the stop go light.
            /// </summary>
            /// <param name="color">The color of the light.</param>
            /// <param name="state">The state of the light (on or blinking).</param>
            /// <param name="brightness">The brightness of the light.</param>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void set_stop_go_light(int color, int state, int brightness, int timeout = 5000)
            {
                // Only RED maps to red; every other integer, not just GREEN, gives green.
                StopGoLightColor colorEnum = (color == RED) ? StopGoLightColor.Red : StopGoLightColor.Green;
                // Only BLINKING (0) gives blinking; any other value is solid. BLINKING shares the
                // value 0 with RED and OFF, so the meaning depends on the parameter position.
                StopGoLightState stateEnum = (state == BLINKING) ? StopGoLightState.Blinking : StopGoLightState.Solid;
                // The log text tests state against SOLID, while the command tests it against
                // BLINKING, so for a value that is neither, the log says "blinking" but the light
                // is set solid. Brightness is passed through unchecked; FULL, HALF, QUARTER and
                // OFF are only suggested values.
                Execute(() => { Logger.InfoFormatted("Setting the stop go light to {0} {1} with a brightness of {2}", (state == SOLID) ? "solid" : "blinking", (color == RED) ? "red" : "green", brightness); return Device.ConsoleModule.SetStopGoLight(colorEnum, stateEnum, brightness); }, timeout);
            }

            /// <summary>
            /// Sets up actuators on the front panel.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void setup_actuators(int timeout = 5000)
            {
                // Always saves the settings of ActuatorModule1; no other actuator module is used
                // here.
                Execute(() => { Logger.Info("Setting up the actuators on the front panel"); return Device.ConsoleModule.SaveActuatorSettings(Device.ActuatorModule1); }, timeout);
            }

            #endregion Other Methods
        }
    }
}
