using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Properties;
using ELBELIA.Devices.Scripting;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.Devices.HM800.Python
{
    /// <summary>
    /// Python library module for data controls.
    /// </summary>
    /// <remarks>
    /// <para><b>Summary</b></para>
    /// <para>
    /// Controls the getting of weight, moisture, test weight, and smart weigh data.
    /// </para>
    /// <para><b>Usage Constraints</b></para>
    /// <para>
    /// None.
    /// </para>
    /// </remarks>
    public static class HM800DataControlModule
    {
        /// <summary>
        /// Data control for the H800.
        /// </summary>
        public class DataControl : HM800ControlBase<HM800Device>
        {
            /// <summary>
            /// Set only when the device is a BDSDevice; when null, the BDS test weight path is
            /// skipped.
            /// </summary>
            private readonly BDSModule _bdsModule;
            /// <summary>
            /// Set only for H2LegacyDevice; when null, the smart weigh methods throw and DSP test
            /// weight paths fall back.
            /// </summary>
            private readonly DspModule _dspModule;
            /// <summary>
            /// The sum of the script timeout extensions of every GrainGage attachment, added to
            /// each data timeout. For example, two attachments with 2000 ms each turn the default
            /// 6000 ms into 10000 ms.
            /// </summary>
            private readonly int _timeoutExtension;
            private const int DefaultTimeout = 6000;

            /// <summary>
            /// Initializes a new instance of the <see cref="DataControl"/> class.
            /// </summary>
            /// <param name="device">The HM800 device.</param>
            /// <param name="logger">Logger for the device.</param>
            public DataControl(HM800Device device, IDeviceLogger logger)
                : base(device, logger)
            {
                // The device can match both type checks, so both modules may be set.
                if (Device is BDSDevice bdsDevice)
                {
                    _bdsModule = bdsDevice.BDSModule;
                }

                if (Device is H2LegacyDevice dspDevice)
                {
                    _dspModule = dspDevice.DspModule;
                }

                // Computed once at construction, so attachments added later do not change the
                // extension.
                foreach (var attachedDevice in Device.AttachedDevices.OfType<IGrainGageAttachment>())
                {
                    _timeoutExtension += attachedDevice.ScriptTimeoutExtension;
                }
            }

            /// <summary>
            /// Retrieves the specified data from the device.
            /// </summary>
            /// <param name="get_weight">if set to <c>true</c> gets the weight data.</param>
            /// <param name="get_moisture">if set to <c>true</c> gets the moisture data.</param>
            /// <param name="get_test_weight">if set to <c>true</c> gets the test weight data.</param>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void get(bool get_weight = true, bool get_moisture = true, bool get_test_weight = true, int timeout = DefaultTimeout)
            {
                // The extension is added before both ExecuteMultiple and the attachment wait, so
                // both use the longer value.
                timeout += _timeoutExtension;

                var commands = new List<Func<IDeviceCommandResult>>();

                if (get_weight)
                {
                    // A sub-sampler reads the hopper weight and the DSP test weight as its weight
                    // data, so this path needs _dspModule to be set.
                    if (Device is GenericSubSampler)
                    {
                        commands.Add(() => { Logger.Info("Retrieving hopper weight data."); return Device.AnalogModule.RetrieveWeightData(); });
                        commands.Add(() => { Logger.Info("Retrieving sub-sample weight data."); return _dspModule.RetrieveTestWeightData(); });
                    }
                    else
                    {
                        commands.Add(() => { Logger.Info("Retrieving weight data."); return Device.AnalogModule.RetrieveWeightData(); });
                    }
                }

                if (get_moisture)
                {
                    commands.Add(() => { Logger.Info("Retrieving moisture data."); return Device.AnalogModule.RetrieveMoistureData(); });
                }

                if (get_test_weight)
                {
                    // An unsupported test weight only logs a warning and is skipped; no exception
                    // is thrown.
                    if (Device.TestWeightType == TestWeightType.None)
                    {
                        Logger.Warn("Test weight requested for device that doesn't support it. Ignoring request.");
                    }
                    else if (_bdsModule != null)
                    {
                        commands.Add(() => { Logger.Info("Retrieving bds test weight data."); return _bdsModule.RetrieveData(); });
                    }
                    else if (Device.TestWeightType == TestWeightType.Analog)
                    {
                        if (_dspModule != null)
                        {
                            commands.Add(() => { Logger.Info("Retrieving analog (dsp) test weight data."); return _dspModule.RetrieveTestWeightData(); });
                        }
                        else if (!get_weight)
                        {
                            commands.Add(() => { Logger.Info("Retrieving analog test weight data."); return Device.AnalogModule.RetrieveWeightData(); });
                        }
                    }
                    else if (Device.TestWeightType == TestWeightType.EM && !get_moisture)
                    {
                        commands.Add(() => { Logger.Info("Retrieving em test weight data."); return Device.AnalogModule.RetrieveMoistureData(); });
                    }
                }

                // If no flags are set, or every test weight path is skipped, the command list is
                // empty.
                ExecuteMultiple(commands, timeout);
                Device.AttachedDataProcessingHandle?.WaitOne(timeout);
            }

            /// <summary>
            /// Retrieves the specified data from the device.
            /// </summary>
            /// <param name="get_weight">if set to <c>true</c> gets the weight data.</param>
            /// <param name="get_moisture">if set to <c>true</c> gets the moisture data.</param>
            /// <param name="get_test_weight">if set to <c>true</c> gets the test weight data.</param>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void get_data(bool get_weight = true, bool get_moisture = true, bool get_test_weight = true, int timeout = DefaultTimeout)
            {
                get(get_weight, get_moisture, get_test_weight, timeout);
            }

            /// <summary>
            /// Retrieves the moisture data from the device.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void get_moisture(int timeout = DefaultTimeout)
            {
                get(false, true, false, timeout);
            }

            /// <summary>
            /// Retrieves the test weight.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void get_test_weight(int timeout = DefaultTimeout)
            {
                get(false, false, true, timeout);
            }

            /// <summary>
            /// Retrieves the weight.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void get_weight(int timeout = DefaultTimeout)
            {
                get(true, false, false, timeout);
            }

            /// <summary>
            /// Retrieves the moisture and weight data from the device.
            /// </summary>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void get_weight_and_moisture(int timeout = DefaultTimeout)
            {
                get(true, true, false, timeout);
            }

            /// <summary>
            /// Retrieves the smart weigh data.
            /// </summary>
            /// <param name="get_weight">if set to <c>true</c> gets the weight data.</param>
            /// <param name="get_test_weight">if set to <c>true</c> gets the test weight data.</param>
            /// <param name="timeout">The command timeout.</param>
            /// <param name="force">if set to <c>true</c> forces the smart retrieve even if GrainGages are present.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            public void smart_retrieve(bool get_weight = true, bool get_test_weight = true, int timeout = DefaultTimeout, bool force = false)
            {
                // Don't smart retrieve w/ GrainGages being present.  Assume that it was done as part of the smart acquire.
                if ((Device.AttachedDevices != null) && Device.AttachedDevices.OfType<IGrainGageAttachment>().Any() && !force)
                {
                    // Returns without sending anything, because smart_acquire already calls this
                    // with force set whenever GrainGages are attached.
                    Device.Logger.Info("Assuming smart retrieve was ran during the smart adquire since GrainGage attachments are present");
                    return;
                }

                // The extension is added after the early return, so skipped calls never use it.
                timeout += _timeoutExtension;

                // ReSharper disable once UseNullPropagation
                if (_dspModule == null)
                {
                    // Smart weigh needs the DSP module; the check comes after the GrainGage early
                    // return, so a non-H2 device with GrainGages returns silently instead of
                    // throwing.
                    throw new InvalidOperationException(Resources.DataControl_smart_retrieve_Smart_weigh_support_is_available_for_H2_systems_only_);
                }

                var commands = new List<Func<IDeviceCommandResult>>();

                if (get_weight)
                {
                    // If both flags are false, the list stays empty.
                    commands.Add(() => { Logger.Info("Retrieving smart weight."); return _dspModule.RetrieveSmartWeight(); });
                }

                if (get_test_weight)
                {
                    commands.Add(() => { Logger.Info("Retrieving smart test weight."); return _dspModule.RetrieveSmartTestWeight(); });
                }

                ExecuteMultiple(commands, timeout);
            }

            /// <summary>
            /// Starts a smart weigh cycle and retrieves the specified data from the device.
            /// </summary>
            /// <param name="get_weight">if set to <c>true</c> gets the weight data.</param>
            /// <param name="get_moisture">if set to <c>true</c> gets the moisture  data.</param>
            /// <param name="get_test_weight">if set to <c>true</c> gets the test weight data.</param>
            /// <param name="timeout">The command timeout.</param>
            /// <exception cref="DeviceCommandErrorException">An error was returned from the device.
            /// This means the command failed.</exception>
            /// <exception cref="DeviceException">An error occurred with the device.</exception>
            /// <exception cref="CommandTimeoutException">The command did not complete within the specified timeout.</exception>
            /// <exception cref="InvalidOperationException">Attempted to run smart_acquire on a non-H2 system.</exception>
            public void smart_acquire(bool get_weight = true, bool get_moisture = true, bool get_test_weight = true, int timeout = DefaultTimeout)
            {
                // When a GrainGage is attached, smart_retrieve below adds the extension again to
                // this already-extended timeout.
                timeout += _timeoutExtension;

                // ReSharper disable once UseNullPropagation
                if (_dspModule == null)
                {
                    // Thrown before any command is sent, even a moisture-only request that does
                    // not need the DSP module.
                    throw new InvalidOperationException(Resources.DataControl_smart_retrieve_Smart_weigh_support_is_available_for_H2_systems_only_);
                }

                var commands = new List<Func<IDeviceCommandResult>>();

                // Moisture is queued first, so it is read before the smart weigh cycles start.
                if (get_moisture)
                {
                    commands.Add(() => { Logger.Info("Retrieving moisture data."); return Device.AnalogModule.RetrieveMoistureData(); });
                }

                if (get_weight)
                {
                    commands.Add(() => { Logger.Info("Starting a smart weight weigh."); return _dspModule.AcquireSmartWeight(); });
                }

                if (get_test_weight)
                {
                    commands.Add(() => { Logger.Info("Starting a smart test weight weigh."); return _dspModule.AcquireSmartTestWeight(); });
                }

                // Only starts the cycles; without attachments, the script must call smart_retrieve
                // itself to get the results.
                ExecuteMultiple(commands, timeout);

                // Make a smart_retrieve call if the grain gage attachment is connected.
                if ((Device.AttachedDevices != null) && Device.AttachedDevices.OfType<IGrainGageAttachment>().Any())
                {
                    // With GrainGages, the retrieve and the attachment wait happen here, which is
                    // why smart_retrieve otherwise skips itself when they are present.
                    Device.Logger.Info("GrainGage attachments exist so smart retrieve will immediately follow the smart aquire");
                    // force is true to get past the GrainGage early return in smart_retrieve.
                    smart_retrieve(get_weight, get_test_weight, timeout, true);
                    Device.AttachedDataProcessingHandle?.WaitOne(timeout);
                }
            }
        }
    }
}
