using System;
using System.Collections.Generic;
using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.Scripting;

namespace ELBELIA.Devices.HM800.Python
{
    /// <summary>
    /// Python library module for tare and analog controls.
    /// </summary>
    /// <remarks>
    /// <para><b>Summary</b></para>
    /// <para>
    /// Controls the tare functions, moisture curves, level readings, and ADC reading.
    /// </para>
    /// <para><b>Usage Constraints</b></para>
    /// <para>
    /// None.
    /// </para>
    /// </remarks>
    public static class HM800AnalogControlModule
    {
        #region Enumerations

        /// <summary>
        /// Enumeration used for tare commands.
        /// </summary>
        public const int TARE_ALL = 1;

        /// <summary>
        /// Enumeration used for tare commands.
        /// </summary>
        public const int TARE_LEVEL_DETECTS = 4;

        /// <summary>
        /// Enumeration used for tare commands.
        /// </summary>
        public const int TARE_MOISTURE = 3;

        /// <summary>
        /// Enumeration used for tare commands.
        /// </summary>
        public const int TARE_WEIGHT = 2;

        #endregion Enumerations

        /// <summary>
        /// AnalogControl control for the H800.
        /// </summary>
        public class AnalogControl : HM800ControlBase<HM800Device>
        {

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="AnalogControl"/> class.
            /// </summary>
            /// <param name="device">The HM800 device.</param>
            /// <param name="logger">Logger for the device.</param>
            public AnalogControl(HM800Device device, IDeviceLogger logger)
                : base(device, logger)
            {
            }

            #endregion Constructors

            #region Other Methods

            /// <summary>
            /// Checks the moisture tare.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void check_moisture_tare(int timeout = 5000)
            {
                // Execute runs the logging and the device call inside its timeout, so the log line
                // is written only when the command actually starts, not when the method is
                // entered.
                Execute(() => { Logger.Info("Checking moisture tare."); return Device.AnalogModule.CheckMoistureTare(); }, timeout);
            }

            /// <summary>
            /// Checks the weight tare.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void check_weight_tare(int timeout = 5000)
            {
                // Same pattern as the moisture check: only the tare check command is sent here,
                // and its outcome arrives as the command result inside Execute, not as a return
                // value to the script.
                Execute(() => { Logger.Info("Checking weight tare."); return Device.AnalogModule.CheckWeightTare(); }, timeout);
            }

            /// <summary>
            /// Loads the moisture curve (EM only).
            /// </summary>
            /// <param name="curve">The moisture curve.</param>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void load_moisture_curve(MoistureCurve curve, int timeout = 5000)
            {
                // Checked before Execute so a missing curve fails at once with an argument error,
                // instead of surfacing inside the command wrapper as a device or timeout error.
                if (curve == null) throw new ArgumentNullException("curve");

                // The curve object is captured by the lambda and handed to the analog module as it
                // is when the command runs.
                Execute(() => { Logger.Info("Loading moisture curve."); return Device.AnalogModule.LoadMoistureCurve(curve); }, timeout);
            }

            /// <summary>
            /// Reset the moisture curve.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void reset_moisture_curve(int timeout = 5000)
            {
                // Only the moisture curve is reset here; the analog board settings are reset
                // separately by reset_settings.
                Execute(() => { Logger.Info("Resetting moisture curve."); return Device.AnalogModule.ResetMoistureCurve(); }, timeout);
            }

            /// <summary>
            /// Reset the analog board settings.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void reset_settings(int timeout = 5000)
            {
                // This resets the settings on the board, but storing them is a separate step
                // through store_settings.
                Execute(() => { Logger.Info("Resetting settings."); return Device.AnalogModule.ResetSettings(); }, timeout);
            }

            /// <summary>
            /// Retrieves the level readings.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void retrieve_level_readings(int timeout = 5000)
            {
                // Unlike the weight and moisture reads, this does not wait on the attached data
                // processing handle afterwards.
                Execute(() => { Logger.Info("Requesting level readings."); return Device.AnalogModule.RetrieveLevelReadings(); }, timeout);
            }

            /// <summary>
            /// Retrieves the moisture curve.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <remarks>For EM only.</remarks>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void retrieve_moisture_curve(int timeout = 5000)
            {
                // No wait on the attached data processing handle follows, so the script may
                // continue before any attachment has handled the curve.
                Execute(() => { Logger.Info("Retrieving moisture curve."); return Device.AnalogModule.RetrieveMoistureCurve(); }, timeout);
            }

            /// <summary>
            /// Retrieves the moisture from the analog board.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void retrieve_moisture_data(int timeout = 5000)
            {
                // The command is sent first; any attached data processing is waited on only after
                // it completes.
                Execute(() => { Logger.Info("Requesting moisture data."); return Device.AnalogModule.RetrieveMoistureData(); }, timeout);
                // Waits for the attached devices to finish processing the new reading, reusing the
                // same timeout, so the total wait can reach twice the timeout, for example 5000 +
                // 5000 = 10000 ms. If no handle is set, this is skipped entirely.
                Device.AttachedDataProcessingHandle?.WaitOne(timeout);
            }

            /// <summary>
            /// Retrieves the analog board settings.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void retrieve_settings(int timeout = 5000)
            {
                // A plain read with no attachment wait, since settings are not a measurement.
                Execute(() => { Logger.Info("Retrieving settings."); return Device.AnalogModule.RetrieveSettings(); }, timeout);
            }

            /// <summary>
            /// Retrieves the moisture and weight data from the analog board.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void retrieve_weight_and_moisture_data(int timeout = 5000)
            {
                // Moisture is listed first so it is requested before weight; ExecuteMultiple
                // receives the commands in this order.
                var commands = new List<Func<IDeviceCommandResult>>
                {
                    () => { Logger.Info("Requesting moisture data."); return Device.AnalogModule.RetrieveMoistureData(); },
                    () => { Logger.Info("Requesting weight data."); return Device.AnalogModule.RetrieveWeightData(); }
                };

                // Both commands share one timeout value rather than each getting its own.
                ExecuteMultiple(commands, timeout);
                // The attachment wait comes once, after both reads, not after each one.
                Device.AttachedDataProcessingHandle?.WaitOne(timeout);
            }

            /// <summary>
            /// Retrieves the weight data from the analog board.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void retrieve_weight_data(int timeout = 5000)
            {
                // Sent first, then the attachment wait with the same timeout, as in
                // retrieve_moisture_data.
                Execute(() => { Logger.Info("Requesting weight data."); return Device.AnalogModule.RetrieveWeightData(); }, timeout);
                // Skipped when no attached data processing handle exists.
                Device.AttachedDataProcessingHandle?.WaitOne(timeout);
            }

            /// <summary>
            /// Stores the analog board settings.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void store_settings(int timeout = 5000)
            {
                // Persists whatever settings the board currently holds; pair with reset_settings
                // or a load to change them first.
                Execute(() => { Logger.Info("Storing settings."); return Device.AnalogModule.StoreSettings(); }, timeout);
            }

            /// <summary>
            /// Tares analog settings.
            /// </summary>
            /// <param name="tare_option">What to tare.</param>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceScriptException">The specified tare command was invalid.</exception>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void tare(int tare_option = TARE_ALL, int timeout = 10000)
            {
                // Built as a delegate so the option is validated before anything is sent to the
                // device.
                Func<IDeviceCommandResult> command;

                // The script-facing integer constants map one to one onto TareOption; any other
                // value, including 0, is rejected.
                switch (tare_option)
                {
                    case TARE_ALL:
                        command = () => { Logger.Info("Taring weight, moisture and level detects."); return Device.AnalogModule.Tare(TareOption.All); };
                        break;
                    case TARE_WEIGHT:
                        command = () => { Logger.Info("Taring weight."); return Device.AnalogModule.Tare(TareOption.Weight); };
                        break;
                    case TARE_MOISTURE:
                        command = () => { Logger.Info("Taring moisture."); return Device.AnalogModule.Tare(TareOption.Moisture); };
                        break;
                    case TARE_LEVEL_DETECTS:
                        command = () => { Logger.Info("Taring level detects."); return Device.AnalogModule.Tare(TareOption.LevelDetects); };
                        break;
                    default:
                        // Thrown before Execute, so an invalid option never reaches the device and
                        // never starts the timeout.
                        throw new DeviceScriptException(Properties.Resources.AnalogControl_tare_The_specified_tare_value_was_invalid_);
                }

                // The default timeout here is 10000 ms, twice the other analog commands, since a
                // tare can take longer.
                Execute(command, timeout);
            }

            #endregion Other Methods
        }
    }
}
