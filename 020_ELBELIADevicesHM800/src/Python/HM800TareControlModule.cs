using System;
using System.Collections.Generic;
using ELBELIA.Devices.HM800.Modules;

namespace ELBELIA.Devices.HM800.Python
{
    /// <summary>
    /// Python library module for performing tare checks.
    /// </summary>
    /// <remarks>
    /// <para><b>Summary</b></para>
    /// <para>
    /// Controls the checking of moisture and weight tare.
    /// </para>
    /// <para><b>Usage Constraints</b></para>
    /// <para>
    /// None.
    /// </para>
    /// </remarks>
    public static class HM800TareControlModule
    {
        /// <summary>
        /// Tare control for the H800.
        /// </summary>
        public class TareControl : HM800ControlBase<PlotCollector>
        {
            /// <summary>
            /// Null unless the device is a BDSDevice; when set, it takes priority for test weight
            /// tare checks.
            /// </summary>
            private readonly BDSModule _bdsModule;
            /// <summary>
            /// Null unless the device is an H2LegacyDevice.
            /// </summary>
            private readonly DspModule _dspModule;

            /// <summary>
            /// Initializes a new instance of the <see cref="TareControl"/> class.
            /// </summary>
            /// <param name="device">The HM800 device.</param>
            /// <param name="logger">Logger for the device.</param>
            public TareControl(IHM800Device device, IDeviceLogger logger)
                : base((PlotCollector) device, logger)
            {
                if (Device is BDSDevice bdsDevice)
                {
                    _bdsModule = bdsDevice.BDSModule;
                }

                if (Device is H2LegacyDevice dspDevice)
                {
                    _dspModule = dspDevice.DspModule;
                }
            }

            /// <summary>
            /// Checks the weight.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void check_weight(int timeout = 5000)
            {
                // All the convenience methods below route to check, so the test weight
                // deduplication rules apply to each of them.
                check(true, false, false, timeout);
            }

            /// <summary>
            /// Checks the moisture.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void check_moisture(int timeout = 5000)
            {
                check(false, true, false, timeout);
            }

            /// <summary>
            /// Checks the test weight.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void check_test_weight(int timeout = 5000)
            {
                check(false, false, true, timeout);
            }

            /// <summary>
            /// Checks the weight and moisture.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void check_weight_and_moisture(int timeout = 5000)
            {
                check(true, true, false, timeout);
            }

            /// <summary>
            /// Checks the specified tare values.
            /// </summary>
            /// <param name="check_weight">if set to <c>true</c> checks weight.</param>
            /// <param name="check_moisture">if set to <c>true</c> checks moisture.</param>
            /// <param name="check_test_weight">if set to <c>true</c> checks test weight.</param>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void check_tare(bool check_weight = true, bool check_moisture = true, bool check_test_weight = true, int timeout = 5000)
            {
                // Same as check; kept as a separate script-facing name.
                check(check_weight, check_moisture, check_test_weight, timeout);
            }


            /// <summary>
            /// Checks the specified tare values.
            /// </summary>
            /// <param name="check_weight">if set to <c>true</c> checks weight.</param>
            /// <param name="check_moisture">if set to <c>true</c> checks moisture.</param>
            /// <param name="check_test_weight">if set to <c>true</c> checks test weight.</param>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            /// <exception cref="NotSupportedException">The device is not an HM800 device.</exception>
            public void check(bool check_weight = true, bool check_moisture = true, bool check_test_weight = true, int timeout = 5000)
            {
                var commands = new List<Func<IDeviceCommandResult>>();

                if (check_weight)
                {
                    // The type test happens inside the lambda, so a non-HM800 device fails only
                    // when the command runs, not when it is queued.
                    commands.Add(() => { Logger.Info("Checking weight tare."); return (Device as HM800Device ?? throw new NotSupportedException()).AnalogModule.CheckWeightTare(); });
                }

                if (check_moisture)
                {
                    commands.Add(() => { Logger.Info("Checking moisture tare."); return (Device as HM800Device ?? throw new NotSupportedException()).AnalogModule.CheckMoistureTare(); });
                }

                if (check_test_weight)
                {
                    // Unlike the weight and moisture checks, this test throws at once, before any
                    // command is queued.
                    var device = Device as HM800Device ?? throw new NotSupportedException();
                    // BDS is used even when TestWeightType is None, unlike get in DataControl,
                    // which checks None first.
                    if (_bdsModule != null)
                    {
                        commands.Add(() => { Logger.Info("Checking bds test weight tare."); return _bdsModule.CheckTare(); });
                    }
                    else if (device.TestWeightType == TestWeightType.Analog)
                    {
                        if (_dspModule != null)
                        {
                            commands.Add(() => { Logger.Info("Checking analog (dsp) test weight tare."); return _dspModule.CheckTestWeightTare(); });
                        }
                        else if (!check_weight)
                        {
                            commands.Add(() => { Logger.Info("Checking analog test weight tare."); return device.AnalogModule.CheckWeightTare(); });
                        }
                    }
                    else if (device.TestWeightType == TestWeightType.EM && !check_moisture)
                    {
                        commands.Add(() => { Logger.Info("Retrieving em test weight data."); return device.AnalogModule.CheckMoistureTare(); });
                    }
                }

                // An empty list is possible when every flag is false or no test weight path
                // matches.
                ExecuteMultiple(commands, timeout);
            }
        }
    }
}
