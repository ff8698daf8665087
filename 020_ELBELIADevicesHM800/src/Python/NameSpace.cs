using ELBELIA.Devices.HM800.Modules;
using ELBELIA.Devices.HM800.Properties;
using ELBELIA.Devices.Scripting;
using System;
using System.Collections.Generic; 

// The modules the BDS, DSP and Sub-Sampler scripts import ("from hm800bds import *"); the script
// engine registers them when it loads this assembly.
[assembly: IronPython.Runtime.PythonModule("hm800bds", typeof(ELBELIA.Devices.HM800.Python.HM800BDSControlModule))]
[assembly: IronPython.Runtime.PythonModule("hm800dsp", typeof(ELBELIA.Devices.HM800.Python.HM800DSPControlModule))]
[assembly: IronPython.Runtime.PythonModule("hm800subsampler", typeof(ELBELIA.Devices.HM800.Python.HM800SubSamplerModule))]

namespace ELBELIA.Devices.HM800.Python
{
    /// <summary>
    /// Defines a set of control classes for an HM800 Sub Sampler
    /// </summary>
    /// <remarks>
    /// It is meant to be imported as <c>import hm800 from ELBELIA.Devices.HM800.Python import HM800SubSamplerModule</c> in iron python and has everything needed
    /// to perform high level operations like retrieving data and taring the sub sampler
    /// <code language="py">
    /// from ELBELIA.Devices.HM800.Python import HM800SubSamplerModule
    /// </code>
    /// </remarks>
    public static class HM800SubSamplerModule
    {
        /// <summary>
        /// These values must stay equal to the matching constants in the other modules, because
        /// scripts pass them to tare() as plain integers.
        /// </summary>
        public const int TARE_ALL = 1;
        public const int TARE_LEVEL_DETECTS = 4;
        public const int TARE_MOISTURE = 3;
        public const int TARE_WEIGHT = 2;

        public class SubSamplerAnalogControl : HM800ControlBase<GenericSubSampler>
        {
            private readonly GenericSubSampler _subSampler;

            /// <summary>
            /// Constructor for passing the device to the control classes and the logger that they will use.
            /// </summary>
            /// <param name="device">The device being controlled by this class.</param>
            /// <param name="logger">The logger used by this class.</param>
            /// <exception cref="System.ArgumentNullException">Thrown when either device or logger are null.</exception>
            public SubSamplerAnalogControl(GenericSubSampler device, IDeviceLogger logger)
                : base(device, logger)
            {
                _subSampler = device;
            }

            /// <summary>
            /// Checks the moisture tare.
            /// </summary>
            public void check_moisture_tare(int timeout = 5000)
            {
                // The two nulls fill the same two trailing arguments of Execute that every
                // single-command method here leaves empty.
                Execute
                (
                    () =>
                    {
                        Logger.Info("Checking moisture tare.");
                        return Device.AnalogModule.CheckMoistureTare();
                    }, timeout
                    , null
                    , null
                );
            }

            /// <summary>
            /// Checks the combined weight tare.
            /// </summary>
            public void check_weight_tare(int timeout = 5000)
            {
                // The hopper and sub-sample tares are separate DSP commands, so both checks run
                // together under one timeout.
                var actions = new List<Func<IDeviceCommandResult>>
                {
                    delegate
                {
                    Logger.Info("Checking hopper tare.");
                    return _subSampler.DspModule.CheckWeightTare();
                },

                delegate
                {
                    Logger.Info("Checking sub-sample tare.");
                    return _subSampler.DspModule.CheckTestWeightTare();
                }
                };

                // The single timeout covers the whole batch; with the default of 5000 that is 5 s
                // for both commands together.
                ExecuteMultiple(actions, timeout);
            }

            /// <summary>
            /// Loads the default moisture curve.
            /// </summary>
            public void load_moisture_curve(MoistureCurve curve, int timeout = 5000)
            {
                // Checked before Execute so a missing curve fails at once rather than inside the
                // device command.
                if (curve == null) throw new ArgumentNullException("curve");
                Execute
                (
                    () =>
                    {
                        Logger.Info("Loading moisture curve.");
                        return Device.AnalogModule.LoadMoistureCurve(curve);
                    }, timeout
                    , null
                    , null
                );

            }

            /// <summary>
            /// Resets the moisture curve to default values.
            /// </summary>
            public void reset_moisture_curve(int timeout = 5000)
            {
                Execute
                (
                    () =>
                    {
                        Logger.Info("Resetting moisture curve.");
                        return Device.AnalogModule.ResetMoistureCurve();
                    }, timeout
                    , null
                    , null
                );
            }

            /// <summary>
            /// Resets the analog settings.
            /// </summary>
            public void reset_settings(int timeout = 5000)
            {
                var actions = new List<Func<IDeviceCommandResult>>()
                {
                    delegate
                    {
                        Logger.Info("Resetting hopper settings.");
                        return _subSampler.DspModule.ResetSettings();
                    },
                
                    delegate
                    {
                        Logger.Info("Resetting sub-sampler settings.");
                        return _subSampler.DspModule.ResetTestWeightSettings();
                    }
                };

                ExecuteMultiple(actions, timeout);
            }

            /// <summary>
            /// Retrieves the analog level readings.
            /// </summary>
            public void retrieve_level_readings(int timeout = 5000)
            {
                Execute
                (
                    () =>
                    {
                        Logger.Info("Requesting level readings.");
                        return Device.AnalogModule.RetrieveLevelReadings();
                    }, timeout
                    , null
                    , null
                );
            }

            /// <summary>
            /// Retrieves the moisture curve data.
            /// </summary>
            public void retrieve_moisture_curve(int timeout = 5000)
            {
                Execute
                (
                    () =>
                    {
                        Logger.Info("Retrieving moisture curve.");
                        return Device.AnalogModule.RetrieveMoistureCurve();
                    }, timeout
                    , null
                    , null
                );
            }

            /// <summary>
            /// Retrieves the analog moisture data.
            /// </summary>
            public void retrieve_moisture_data(int timeout = 5000)
            {
                Execute
                (
                    () =>
                    {
                        Logger.Info("Requesting moisture data.");
                        return Device.AnalogModule.RetrieveMoistureData();
                    }, timeout
                    , null
                    , null
                );
            }

            /// <summary>
            /// Retrieves the analog settings.
            /// </summary>
            public void retrieve_settings(int timeout = 5000)
            {
                var actions = new List<Func<IDeviceCommandResult>>()
                {
                    delegate
                    {
                        Logger.Info("Retrieving hopper settings.");
                        return _subSampler.DspModule.RetrieveSettings();
                    },
                
                    delegate
                    {
                        Logger.Info("Retrieving sub-sampler settings.");
                        return _subSampler.DspModule.RetrieveTestWeightSettings();
                    }
                };

                ExecuteMultiple(actions, timeout);
            }

            /// <summary>
            /// Retrieves the hopper weight, sub-sample weight and moisture data simultaneously
            /// </summary>
            public void retrieve_weight_and_moisture_data(int timeout = 5000)
            {
                // Weight commands go to the DSP module and moisture to the analog module, so the
                // three requests go to two modules.
                var actions = new List<Func<IDeviceCommandResult>>();
                
                actions.Add ( 
                    delegate
                {
                    Logger.Info("Retrieving hopper weight data.");
                    return _subSampler.DspModule.RetrieveWeightData();
                });

                actions.Add (
                    delegate
                    {
                        // This step retrieves, not resets; only the log text says otherwise.
                        Logger.Info("Resetting sub sampler weight data.");
                        return _subSampler.DspModule.RetrieveTestWeightData();
                    }
                );

                actions.Add (
                    delegate
                {
                    Logger.Info("Requesting moisture data.");
                    return Device.AnalogModule.RetrieveMoistureData();
                });

                ExecuteMultiple(actions, timeout);
            }

            /// <summary>
            /// Retrieves the hopper weight and sub-sample weight data simultaneously
            /// </summary>
            public void retrieve_weight_data(int timeout = 5000)
            {
                var actions = new List<Func<IDeviceCommandResult>>();
                
                actions.Add ( 
                    delegate
                {
                    Logger.Info("Retrieving hopper weight data.");
                    return _subSampler.DspModule.RetrieveWeightData();
                });

                actions.Add (
                    delegate
                    {
                        Logger.Info("Resetting sub sampler weight data.");
                        return _subSampler.DspModule.RetrieveTestWeightData();
                    }
                );

                ExecuteMultiple(actions, timeout);
            }

            /// <summary>
            /// Stores the analog settings.
            /// </summary>
            public void store_settings(int timeout = 5000)
            {
                var actions = new List<Func<IDeviceCommandResult>>()
                {
                    delegate
                    {
                        Logger.Info("Storing hopper settings.");
                        return _subSampler.DspModule.StoreSettings();
                    },
                
                    delegate
                    {
                        Logger.Info("Storing sub-sampler settings.");
                        return _subSampler.DspModule.StoreTestWeightSettings();
                    }
                };

                ExecuteMultiple(actions, timeout);
            }

            /// <summary>
            /// Tares the hopper weight. 
            /// </summary>
            public void tare_hopper_weight(int timeout = 5000)
            {
                Execute
                (
                    () =>
                    {
                        Logger.Info("Taring hopper weight.");
                        return _subSampler.DspModule.Tare(TareOption.Weight);
                    }, timeout
                    , null
                    , null
                );
            }

            /// <summary>
            /// Tares the sub-sample weight. 
            /// </summary>
            public void tare_sub_weight(int timeout = 5000)
            {
                Execute
                (
                    () =>
                    {
                        Logger.Info("Taring sub-sample weight.");
                        return _subSampler.DspModule.TareTestWeight();

                    }, timeout
                    , null
                    , null
                );
            }

            /// <summary>
            /// Tares both weight values for the hopper and sub sampler.
            /// </summary>
            public void tare_combined_weight(int timeout = 5000)
            {
                var actions = new List<Func<IDeviceCommandResult>>()
                {
                    delegate
                    {
                        Logger.Info("Taring hopper weight.");
                        return _subSampler.DspModule.Tare(TareOption.Weight);
                    },

                    delegate
                    {
                        Logger.Info("Taring sub-sampler weight.");
                        return _subSampler.DspModule.TareTestWeight();
                    }
                };

                ExecuteMultiple(actions, timeout);
            }

            /// <summary>
            /// Tare's the analog weight and/or moisture value and/or the level detects
            /// </summary>
            public void tare(int tare_option = TARE_ALL, int timeout = 5000)
            {
                // NOTE: expectation is that this will just be broadcasted, technically, but now we just want this for
                //       backwards compatibility, so we are repeating code to do the operation.
                var actions = new List<Func<IDeviceCommandResult>>();
                // TARE_ALL covers hopper weight, moisture and level detects in one DSP command,
                // but the sub-sample needs its own tare, hence the second action.
                if (tare_option == TARE_ALL)
                {
                    actions.Add(delegate
                    {
                        Logger.Info("Taring hopper weight, moisture and level detects.");
                        return _subSampler.DspModule.Tare(TareOption.All);
                    });

                    actions.Add(delegate
                    {
                        Logger.Info("Taring sub-sampler weight.");
                        return _subSampler.DspModule.TareTestWeight();
                    });

                }
                else if (tare_option == TARE_WEIGHT)
                {
                    actions.Add(delegate
                    {
                        Logger.Info("Taring hopper weight.");
                        return _subSampler.DspModule.Tare(TareOption.Weight);
                    });

                    actions.Add(delegate
                    {
                        Logger.Info("Taring sub-sampler weight.");
                        return _subSampler.DspModule.TareTestWeight();
                    });
                }
                else if (tare_option == TARE_MOISTURE)
                {
                    actions.Add(
                        delegate
                        {
                            Logger.Info("Taring moisture.");
                            return Device.AnalogModule.Tare(TareOption.Moisture);
                        }
                    );
                }
                else if (tare_option == TARE_LEVEL_DETECTS)
                {
                    actions.Add(
                        delegate
                        {
                            Logger.Info("Taring level detects.");
                            return Device.AnalogModule.Tare(TareOption.LevelDetects);
                        }
                    );
                }
                else
                {
                    // Any value other than 1 to 4 is rejected before any command is sent.
                    throw new DeviceScriptException(Resources.AnalogControl_tare_The_specified_tare_value_was_invalid_);
                }

                ExecuteMultiple(actions, timeout);
            }
        }

        public class SubSamplerDataControl : HM800ControlBase<GenericSubSampler>
        {
            private readonly GenericSubSampler _subSampler;

            /// <summary>
            /// Constructor for passing the device to the control classes and the logger that they will use.
            /// </summary>
            /// <param name="device">The device being controlled by this class.</param>
            /// <param name="logger">The logger used by this class.</param>
            public SubSamplerDataControl(GenericSubSampler device, IDeviceLogger logger) 
                : base(device, logger)
            {
                _subSampler = device;
            }

            /// <summary>
            /// Performs all requested read operations simultaneously.
            /// </summary>
            public void get(bool get_hopper_weight = true
                , bool get_sub_weight = true
                , bool get_moisture = true
                , int timeout = 5000)
            {
                var actions = new List<Func<IDeviceCommandResult>>();

                // If all three flags are false the list is empty, and the outcome is up to
                // ExecuteMultiple.
                if ( get_hopper_weight)
                {
                    actions.Add(delegate
                    {
                        Logger.Info("Retrieving hopper weight data.");
                        return _subSampler.DspModule.RetrieveWeightData();
                    });
                }

                if (get_sub_weight)
                {
                    actions.Add(delegate
                    {
                        Logger.Info("Retrieving sub-sample weight data.");
                        return _subSampler.DspModule.RetrieveTestWeightData();
                    });
                }

                if ( get_moisture)
                {
                    actions.Add(delegate
                    {
                        Logger.Info("Retrieving moisture data.");
                        return Device.AnalogModule.RetrieveMoistureData();
                    });
                }

                ExecuteMultiple(actions, timeout);
            }

            /// <summary>
            /// Retrieves the combined weight data from the hopper and sub sampler.
            /// </summary>
            public void get_combined_weight( int timeout = 5000)
            {
                get(true, true, false, timeout);
            }

            /// <summary>
            /// Retrieves the combined weight and moisture data from the hopper and sub sampler.
            /// </summary>
            public void get_combined_weight_and_moisture(int timeout = 5000)
            {
                get(true, true, true, timeout);
            }

            /// <summary>
            /// Performs all requested read operations simultaneously.
            /// </summary>
            public void get_data(bool get_weight = true, bool get_sub_weight = true, bool get_moisture = true
                , int timeout = 5000)
            {
                get(get_weight, get_sub_weight, get_moisture, timeout);
            }

            /// <summary>
            /// Retrieves the hopper weight data.
            /// </summary>
            public void get_hopper_weight(int timeout = 5000)
            {
                get(true, false, false, timeout);
            }

            /// <summary>
            /// Retrieves the hopper weight and moisture data.
            /// </summary>
            public void get_hopper_weight_and_moisture(int timeout = 5000)
            {
                get(true, false, true, timeout);
            }

            /// <summary>
            /// Retrieves the moisture data.
            /// </summary>
            public void get_moisture(int timeout = 5000)
            {
                get(false, false, true, timeout);
            }

            /// <summary>
            /// Retrieves the sub-sample weight data.
            /// </summary>
            public void get_sub_weight(int timeout = 5000)
            {
                get(false, true, false, timeout);
            }

            /// <summary>
            /// Retrieves the sub-sample weight and moisture data.
            /// </summary>
            public void get_sub_weight_and_moisture(int timeout = 5000)
            {
                get(false, true, true, timeout);
            }

            /// <summary>
            /// Retrieves the combined weight and moisture data from the hopper and sub sampler.
            /// </summary>

            public void get_weight_and_moisture(int timeout = 5000)
            {
                // NOTE: This is the same as get_combined_weight_and_moisture
                //       but kept to just maintain backwards compatibility.
                get_combined_weight_and_moisture(timeout);
            }
        }

        public class SubSamplerTareControl : HM800ControlBase<GenericSubSampler>
        {
            private readonly GenericSubSampler _subSampler;
               
            /// <summary>
            /// Constructor for passing the device to the control classes and the logger that they will use.
            /// </summary>
            /// <param name="device">The device being controlled by this class.</param>
            /// <param name="logger">The logger used by this class.</param>
            public SubSamplerTareControl(GenericSubSampler device, IDeviceLogger logger) 
                : base(device, logger)
            {
                _subSampler = device;
            }

            /// <summary>
            /// Checks up to 3 tares
            /// </summary>
            public void check(bool check_hopper_weight = true, bool check_sub_weight = true, bool check_moisture = true
                , int timeout = 5000)
            {
                var actions = new List<Func<IDeviceCommandResult>>();

                // Each flag adds at most one command, so at most three run; all false gives an
                // empty batch.
                if ( check_hopper_weight == true)
                {
                    actions.Add ( delegate
                    {
                        Logger.Info("Checking hopper weight tare.");
                        return _subSampler.DspModule.CheckWeightTare();
                    });
                }

                if (check_sub_weight == true)
                {
                    actions.Add (delegate
                    {
                        Logger.Info("Checking sub-sample weight tare.");
                        return _subSampler.DspModule.CheckTestWeightTare();
                    });
                }

                if ( check_moisture == true)
                {
                    actions.Add(delegate
                    { 
				        Logger.Info("Checking moisture tare.");
				        return Device.AnalogModule.CheckMoistureTare();
			        });
                }

                ExecuteMultiple(actions, timeout);
            }

            /// <summary>
            /// The helpers below are fixed flag combinations of check(); the argument order is
            /// hopper, sub-sample, moisture.
            /// </summary>
            public void check_combined_weight(int timeout = 5000)
            {
                check(true, true, false, timeout);
            }
            public void check_combined_weight_and_moisture(int timeout = 5000)
            {
                check(true, true, true, timeout);
            }
            
            public void check_hopper_weight(int timeout = 5000)
            {
                check(true, false, false, timeout);
            }
            
            public void check_hopper_weight_and_moisture(int timeout = 5000)
            {
                check(true, false, true, timeout);
            }

            public void check_moisture(int timeout = 5000)
            {
                check(false,false,true,timeout);
            }

            public void check_sub_weight(int timeout = 5000)
            {
                check(false, true, false, timeout);
            }
            
            public void check_sub_weight_and_moisture(int timeout = 5000)
            {
                check(false, true, true, timeout);
            }

            /// <summary>
            /// Same as check(), with the first flag named check_weight.
            /// </summary>
            public void check_tare(bool check_weight = true, bool check_sub_weight = true, bool check_moisture = true
                , int timeout = 5000)
            {
                check(check_weight, check_sub_weight, check_moisture, timeout);
            }
        }
    }

    /// <summary>
    /// The same tare values as HM800SubSamplerModule, so scripts can use either module's constants.
    /// </summary>
    public static class HM800DSPControlModule
    {
        public const int TARE_ALL = 1;
        public const int TARE_LEVEL_DETECTS = 4;
        public const int TARE_MOISTURE = 3;
        public const int TARE_WEIGHT = 2;

        public class DspControl : HM800ControlBase<H2LegacyDevice>
        {
            #region Constructors
            /// <summary>
            /// Constructor for passing the device to the control classes and the logger that they will use.
            /// </summary>
            /// <param name="device">The device being controlled by this class.</param>
            /// <param name="logger">The logger used by this class.</param>
            public DspControl(H2LegacyDevice device, IDeviceLogger logger) : base(device, logger)
            {
                H2Device = device;
            }
            #endregion

            #region Properties
            /// <summary>
            /// Returns H2 specific Device.
            /// </summary>
            protected H2LegacyDevice H2Device { get; private set; }
            #endregion

            #region Public Methods

            /// <summary>
            /// Verifies the test weight tare
            /// </summary>
            public void check_test_weight_tare(int timeout = 5000)
            {
                Execute(
                    () =>
                    {
                        Logger.Info("Checking DSP test weight tare.");
                        return H2Device.DspModule.CheckTestWeightTare();
                    }, timeout, null, null);
            }

            /// <summary>
            /// Forces the Weight module to reset to factory default values
            /// </summary>
            public void reset_test_weight_settings(int timeout = 5000)
            {
                Execute(
                    () =>
                    {
                        Logger.Info("Restoring DSP test weight settings.");
                        return H2Device.DspModule.ResetTestWeightSettings();
                    }, timeout, null, null);
            }

            /// <summary>
            /// Reads the test weight data from the DSP
            /// </summary>
            public void retrieve_test_weight_data(int timeout = 5000)
            {
                Execute(
                    () =>
                    {
                        Logger.Info("Retrieving DSP test weight data.");
                        return H2Device.DspModule.RetrieveTestWeightData();
                    }, timeout, null, null);                
            }

            /// <summary>
            /// Reads the Weight settings from the DSP
            /// </summary>
            public void retrieve_test_weight_settings(int timeout = 5000)
            {
                Execute(
                    () =>
                    {
                        Logger.Info("Retrieving DSP test weight settings.");
                        return H2Device.DspModule.RetrieveTestWeightSettings();
                    }, timeout, null, null);                
            }

            /// <summary>
            /// Stores the Weight settings in the DSP
            /// </summary>
            
            public void store_test_weight_settings(int timeout = 5000)
            {
                Execute(
                    () =>
                    {
                        Logger.Info("Storing DSP test weight settings.");
                        return H2Device.DspModule.StoreTestWeightSettings();
                    }, timeout, null, null);                
            }

            /// <summary>
            /// Tares the weight subsystem
            /// </summary>
            public void tare_test_weight(int timeout = 10000)
            {
                // The default timeout here is 10000, twice that of the other commands.
                Execute(
                    () =>
                    {
                        Logger.Info("Taring DSP test weight.");
                        return H2Device.DspModule.TareTestWeight();
                    }, timeout, null, null);
            }

            #endregion //Public Methods 

        }
    }

    /// <summary>
    /// Control module that can be placed into ironpython to control a BDS device.
    /// </summary>
    /// <remarks>
    /// It is meant to be imported as <c>import BDS from ELBELIA.Devices.HM800.Python import HM800BDSControlModule</c> in iron python
    /// and has everything needed to perform high level operations like retrieving data and taring the BDS
    /// <code language="py">
    /// from ELBELIA.Devices.HM800.Python import HM800BDSControlModule
    /// </code>
    /// </remarks>

    public static class HM800BDSControlModule
    {
        /// <summary>
        /// These constants match the other modules, but tare() on BDSControl takes no option and
        /// does not use them.
        /// </summary>
        public const int TARE_ALL = 1;
        public const int TARE_LEVEL_DETECTS = 4;
        public const int TARE_MOISTURE = 3;
        public const int TARE_WEIGHT = 2;

        public class BDSControl : HM800ControlBase<BDSDevice>
        {
            #region Constructors
            /// <summary>
            /// Constructor for passing the device to the control classes and the logger that they will use.
            /// </summary>
            /// <param name="device">The device being controlled by this class.</param>
            /// <param name="logger">The logger used by this class.</param>
            public BDSControl(BDSDevice device, IDeviceLogger logger)
                : base(device, logger)
            {
                BDSDevice = device;
            }
            #endregion

            #region Properties
            /// <summary>
            /// Returns BDS specific Device.
            /// </summary>
            protected BDSDevice BDSDevice { get; private set; }
            #endregion

            #region Public Methods

            /// <summary>
            /// Verifies a tare
            /// </summary>
            public void check_tare(int timeout = 5000)
            {
                Execute(
                    () =>
                    {
                        Logger.Info("Checking BDS tare.");
                        return BDSDevice.BDSModule.CheckTare();
                    }, timeout, null, null);
            }

            /// <summary>
            /// Forces the Module to reset to factory default values
            /// </summary>
            [Obsolete("Use reset_settings instead.")]
            public void restore_settings(int timeout = 5000)
            {
                // Kept under its old name for existing scripts; it only forwards to
                // reset_settings.
                reset_settings(timeout);
            }

            /// <summary>
            /// Resets the BDS settings to factory default values
            /// </summary>
            public void reset_settings(int timeout = 5000)
            {
                Execute(
                    () =>
                    {
                        Logger.Info("Restoring BDS settings.");
                        return BDSDevice.BDSModule.ResetSettings();
                    }, timeout, null, null);
            }
            /// <summary>
            /// Reads the data from the BDS
            /// </summary>
            public void retrieve_data(int timeout = 5000)
            {
                Execute(
                    () =>
                    {
                        Logger.Info("Retrieving BDS data.");
                        return BDSDevice.BDSModule.RetrieveData();
                    }, timeout, null, null);                
            }

            /// <summary>
            /// Retrieves the BDS settings.
            /// </summary>
            public void retrieve_settings(int timeout = 5000)
            {
                Execute(
                    () =>
                    {
                        Logger.Info("Retrieving BDS settings.");
                        return BDSDevice.BDSModule.RetrieveSettings();
                    }, timeout, null, null);                
            }

            /// <summary>
            /// Stores the BDS settings.
            /// </summary>
            public void store_settings(int timeout = 5000)
            {
                Execute(
                    () =>
                    {
                        Logger.Info("Storing BDS settings.");
                        return BDSDevice.BDSModule.StoreSettings();
                    }, timeout, null, null);                
            }

            /// <summary>
            /// Tares the weight.
            /// </summary>
            public void tare(int timeout = 5000)
            {
                Execute(
                    () =>
                    {
                        Logger.Info("Taring the BDS load cell.");
                        return BDSDevice.BDSModule.Tare();
                    }, timeout, null, null);
            }
            #endregion //Public Methods
        }
    }
}
