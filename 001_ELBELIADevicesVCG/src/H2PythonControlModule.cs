using ELBELIA.Devices.Commands;
using ELBELIA.Devices.VCG.Commands;
using ELBELIA.Devices.VCG.Properties;
using IronPython.Runtime;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

// The modules the H2 scripts import ("from vcg import *", "from scriptutil import *"); the
// script engine registers them when it loads this assembly.
[assembly: PythonModule("vcg", typeof(ELBELIA.Devices.VCG.H2PythonControlModule))]
[assembly: PythonModule("scriptutil", typeof(ELBELIA.Devices.VCG.ScriptUtilModule))]

namespace ELBELIA.Devices.VCG
{
    /// <summary>The standard script helpers; the H2 scripts use none of them.</summary>
    public static class ScriptUtilModule
    {
    }

    public static class H2PythonControlModule
    {
        /// <summary>
        /// Static, so it is shared by every H2Control instance. It starts unsignalled, which makes
        /// get_plot_data wait until a cycle-start handler sets it.
        /// </summary>
        private static readonly ManualResetEvent _canContinue = new ManualResetEvent(false);
        private static volatile bool _cycleStarted;
        public const int DefaultTimeout = 15000;

        // array modes
        public const int OPEN = 0;
        public const int CLOSE = 1;
        public const int CYCLE = 2;

        // tare options
        public const int TARE_ALL = 1;
        public const int TARE_LEVEL_DETECTS = 4;
        public const int TARE_MOISTURE = 3;
        public const int TARE_WEIGHT = 2;
        public const int TARE_TEST_WEIGHT = 6;

        /// <summary>
        /// A single shared instance for the non-keyed Get. It is cleared when that device is
        /// disabled, so the next Get builds a new instance.
        /// </summary>
        private static H2Control _control;
        /// <summary>
        /// Instances keyed by type name. Entries are never removed, and the dictionary has no
        /// locking.
        /// </summary>
        private static Dictionary<string, H2Control> _controlModules = new Dictionary<string, H2Control>();

        public static bool has_actautor_module_2(VCGDevice device)
        {
            // Module 2 is recognised only by this address value.
            return device.ActuatorModules.Any(a => (a.Address) == VCG.Actuator2NodeId);
        }

        public static void validate_actuator_module_2(VCGDevice device)
        {
            if (!has_actautor_module_2(device))
            {
                throw new InvalidGrainGageException(ELBELIA.Devices.Properties.Resource.SecondActuatorRequiredInvalidGrainGageErrorMessage);
            }
        }

        public class H2Control
        {
            public H2Control(VCGDevice device, IDeviceLogger logger)
            {
                Device = device;
                Logger = logger;
                Device.Disabled += Device_Disabled;
            }

            #region Event Handlers

            private void Device_Disabled(object sender, DisabledEventArgs e)
            {
                Device.Disabled -= Device_Disabled;
                // This clears only the shared _control, even for instances created through the
                // keyed Get, so a disabled keyed instance stays in _controlModules.
                _control = null;
            }
            #endregion

            protected VCGDevice Device { get; }
            protected IDeviceLogger Logger { get; }

            public bool PreventScriptTimeout { get; set; }

            /// <summary>
            /// Gets the VCG control module (from the current control module if present)
            /// </summary>
            /// <param name="device"></param>
            /// <param name="logger"></param>
            /// <returns></returns>
            public static H2Control Get(VCGDevice device, IDeviceLogger logger)
            {
                logger.Debug("Retreiving VCG control module");
                // After the first call, later calls return the cached instance even when a
                // different device or logger is passed, until a disable clears it.
                return _control ?? (_control = new H2Control(device, logger));
            }

            /// <summary>
            /// Gets the VCG control module (from the current control module if present)
            /// </summary>
            /// <param name="device"></param>
            /// <param name="logger"></param>
            /// <returns></returns>
            public static H2Control Get(VCGDevice device, IDeviceLogger logger, string typeName)
            {
                logger.Debug("Retreiving VCG control module " + typeName);
                // The first device and logger given for a type name win. Later calls with the same
                // name ignore their arguments.
                if (!_controlModules.ContainsKey(typeName))
                {
                    _controlModules.Add(typeName, new H2Control(device, logger));
                }
                return _controlModules[typeName];
            }
            public bool initialize(int timeout = DefaultTimeout)
            {
                Device.Logger.Info("initializing VCG via script");

                var waitResult = Device.VcgCommands.H2ControlCommands.Initialize();

                // The send step has a fixed 5000 ms limit. The timeout parameter only bounds the
                // wait for completion that follows.
                if (CommandHandler.Wait(waitResult, true, 5000) != CommandHandlerWaitResult.Completed || !waitResult.CompletedSuccessfully)
                {
                    Device.Logger.Warn("Initialize command was not successful");
                    Device.NotifyWarningOccurred(new WarningEventArgs(Resources.H2Control_initialize_Timeout_waiting_for_initialization_to_complete));
                    return false;
                }

                var result = Device.VcgCommands.H2StateInfo.AwaitInitializeCompletion(timeout);
                if (!result)
                {
                    Device.Logger.Warn("Timeout awaiting initialization to complete");
                    Device.NotifyWarningOccurred(new WarningEventArgs(Resources.H2Control_initialize_Timeout_waiting_for_initialization_to_complete));
                }
                return result;
            }

            /// <summary>
            /// Enters glean mode (for double)
            /// </summary>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public CommandHandlerWaitResult enter_glean(int timeout = DefaultTimeout)
            {
                Device.Logger.Info("entering glean from script");
                if (Device.GrainGageType == GrainGageType.Triple)
                {
                    H2GrainGage grainGageDevice = Device as H2GrainGage;
                    if (grainGageDevice != null)
                    {
                        IDeviceCommandResult[] commandResults = new[]
                        {
                                grainGageDevice.Actuators.TopGate?.Open(),
                                grainGageDevice.Actuators.BottomGate?.Open(),
                                grainGageDevice.Actuators.Evacuation?.Open(),
                                grainGageDevice.Actuators.LeftHopper?.Open(),
                                grainGageDevice.Actuators.RightHopper?.Open(),
                                grainGageDevice.Actuators.Right2Hopper?.Open(),
                                grainGageDevice.Actuators.Separator?.Close()
                            }.Where(n => n != null).ToArray();

                        // Isolation is accessed directly here, so it must not be null, unlike the
                        // actuators in the list above that are accessed with ?.
                        if (grainGageDevice.Actuators.Isolation.ActuatorType != ActuatorType.None)
                        {
                            commandResults = commandResults.Concat(new[]
                            {
                                grainGageDevice.Actuators.Isolation?.Open()
                            }).ToArray();
                        }
                        // For a Triple gauge, glean mode is the set of actuator positions listed
                        // above, not a gateway mode change. Only the overall wait result is
                        // returned.
                        return CommandHandler.WaitOnMultipleResults(commandResults, true, timeout).Item1;
                    }
                }
                return CommandHandler.Wait(Device.VcgCommands.H2ControlCommands.Send(GatewayCollectionMode.Glean), true, timeout);
            }

            /// <summary>
            /// Exits glean mode (or singles collection) mode
            /// </summary>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public CommandHandlerWaitResult exit_glean(int timeout = DefaultTimeout)
            {
                Device.Logger.Info("exiting glean from script");
                if (Device.GrainGageType == GrainGageType.Triple)
                {
                    H2GrainGage grainGageDevice = Device as H2GrainGage;
                    if (grainGageDevice != null)
                    {
                        IDeviceCommandResult[] commandResults = new[]
                        {
                            grainGageDevice.Actuators.TopGate?.Close(),
                            grainGageDevice.Actuators.BottomGate?.Close(),
                            grainGageDevice.Actuators.Evacuation?.Close(),
                            grainGageDevice.Actuators.LeftHopper?.Close(),
                            grainGageDevice.Actuators.RightHopper?.Close(),
                            grainGageDevice.Actuators.Right2Hopper?.Close(),
                            grainGageDevice.Actuators.Separator?.Open()
                        }.Where(n => n != null).ToArray();

                        // Isolation is opened when entering glean and closed when leaving it.
                        if (grainGageDevice.Actuators.Isolation.ActuatorType != ActuatorType.None)
                        {
                            commandResults = commandResults.Concat(new[]
                            {
                                grainGageDevice.Actuators.Isolation?.Close()
                            }).ToArray();
                        }
                        return CommandHandler.WaitOnMultipleResults(commandResults, true, timeout).Item1;

                    }
                }
                // Outside a Triple gauge, leaving glean goes back to Plot when the device collects
                // plots, and to Strip for any other collection mode.
                return CommandHandler.Wait(
                    Device.CollectionMode == CollectionMode.Plot
                        ? Device.VcgCommands.H2ControlCommands.Send(GatewayCollectionMode.Plot)
                        : Device.VcgCommands.H2ControlCommands.Send(GatewayCollectionMode.Strip),
                    true,
                    timeout);
            }

            /// <summary>
            /// Tare all
            /// </summary>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void tare_check_all(int timeout = DefaultTimeout)
            {
                Device.Logger.Info("script tare check all");
                CommandHandler.Wait(Device.VcgCommands.H2ControlCommands.Send(Rpdo1Command.Commands.CheckTareAll), true, timeout);
            }

            public void tare_all(int timeout = DefaultTimeout)
            {
                Device.Logger.Info("script tare all");
                CommandHandler.Wait(Device.VcgCommands.H2ControlCommands.Send(Rpdo1Command.Commands.TareAll), true, timeout);
            }

            /// <summary>
            /// Tare weight
            /// </summary>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void tare_weight(int timeout = DefaultTimeout)
            {
                Device.Logger.Info("script tare weight");
                CommandHandler.Wait(Device.VcgCommands.H2ControlCommands.Send(Rpdo1Command.Commands.TareWeight), true, timeout);
            }

            /// <summary>
            /// Tare moisture
            /// </summary>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void tare_moisture(int timeout = DefaultTimeout)
            {
                Device.Logger.Info("script tare moisture");
                CommandHandler.Wait(Device.VcgCommands.H2ControlCommands.Send(Rpdo1Command.Commands.TareMoisture), true, timeout);
            }

            /// <summary>
            /// Tare test weight
            /// </summary>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void tare_test_weight(int timeout = DefaultTimeout)
            {
                Device.Logger.Info("script tare test weight");
                CommandHandler.Wait(Device.VcgCommands.H2ControlCommands.Send(Rpdo1Command.Commands.TareTestWeight), true, timeout);
            }

            /// <summary>
            /// Tare level
            /// </summary>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void tare_level(int timeout = DefaultTimeout)
            {
                Device.Logger.Info("script tare level");
                CommandHandler.Wait(Device.VcgCommands.H2ControlCommands.Send(Rpdo1Command.Commands.TareLevelDetect), true, timeout);
            }

            /// <summary>
            /// Perform one or more tare options via script.  Use class constants TARE_ALL, TARE_WEIGHT, TARE_MOISTURE, TARE_TEST_WEIGHT, etc.  This does not check if the functionality is enabled in the gui.
            /// </summary>
            /// <param name="tare_option"></param>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void tare(int tare_option = TARE_ALL, int timeout = 10000)
            {
                // Values without a case, including 0 and any other value, do nothing. This default
                // timeout is 10000 rather than DefaultTimeout.
                switch (tare_option)
                {
                    case TARE_ALL:
                        tare_all(timeout);
                        break;
                        
                    case TARE_WEIGHT:
                        tare_weight(timeout);
                        break;

                    case TARE_MOISTURE:
                        tare_moisture(timeout);
                        break;

                    case TARE_LEVEL_DETECTS:
                        tare_level(timeout);
                        break;

                    case TARE_TEST_WEIGHT:
                        tare_test_weight(timeout);
                        break;                    
                }
            }

            /// <summary>
            /// Check weight tare option via script.  This does not check if the functionality is enabled in the gui.
            /// </summary>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void check_weight(int timeout = 5000)
            {
                Device.Logger.Info("script tare check weight");
                CommandHandler.Wait(Device.VcgCommands.H2ControlCommands.Send(Rpdo1Command.Commands.CheckTareWeight), true, timeout);
            }

            /// <summary>
            /// Check moisture tare option via script.  This does not check if the functionality is enabled in the gui.
            /// </summary>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void check_moisture(int timeout = 5000)
            {
                Device.Logger.Info("script tare check moisture");
                CommandHandler.Wait(Device.VcgCommands.H2ControlCommands.Send(Rpdo1Command.Commands.CheckTareMoisture), true, timeout);
            }

            /// <summary>
            /// Check test weight tare option via script.  This does not check if the functionality is enabled in the gui.
            /// </summary>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void check_test_weight(int timeout = 5000)
            {
                Device.Logger.Info("script tare check test weight");
                CommandHandler.Wait(Device.VcgCommands.H2ControlCommands.Send(Rpdo1Command.Commands.CheckTareTestweight), true, timeout);
            }

            /// <summary>
            /// Check weight and moisture tare options via script.  This does not check if the functionality is enabled in the gui.
            /// </summary>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void check_weight_and_moisture(int timeout = 5000)
            {
                Device.Logger.Info("script tare check test weight");
                CommandHandler.Wait(Device.VcgCommands.H2ControlCommands.Send(Rpdo1Command.Commands.CheckTareWeightMoisture), true, timeout);
            }

            /// <summary>
            /// Check weight moisture level tare options via script.  This does not check if the functionality is enabled in the gui.
            /// </summary>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void check_weight_and_moisture_and_leveldetect(int timeout = 5000)
            {
                Device.Logger.Info("script tare check test weight");
                CommandHandler.Wait(Device.VcgCommands.H2ControlCommands.Send(Rpdo1Command.Commands.CheckTareWeightMoistureLevel), true, timeout);
            }

            /// <summary>
            /// Check tare options via script.
            /// </summary>
            /// <param name="check_weight_tare"></param>
            /// <param name="check_moisture_tare"></param>
            /// <param name="check_test_weight_tare"></param>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void check_tare(bool check_weight_tare = true, bool check_moisture_tare = true, bool check_test_weight_tare = true, int timeout = 5000)
            {

                // Only five flag combinations send a command. Any other combination, such as
                // moisture with test weight, or all flags false, sends nothing.
                if (check_weight_tare && check_moisture_tare && check_test_weight_tare)
                {
                    tare_check_all(timeout);
                }
                else if (check_weight_tare && check_moisture_tare && !check_test_weight_tare)
                {
                    check_weight_and_moisture(timeout);
                }
                else if (check_weight_tare && !check_moisture_tare && !check_test_weight_tare)
                {
                    check_weight(timeout);
                }
                else if (!check_weight_tare && check_moisture_tare && !check_test_weight_tare)
                {
                    check_moisture(timeout);
                }
                else if (!check_weight_tare && !check_moisture_tare && check_test_weight_tare)
                {
                    check_test_weight(timeout);
                }
            }

            /// <summary>
            /// These are halts reported by the device state, unlike the requested locks in
            /// IsLockAsserted.
            /// </summary>
            private bool IsLocked()
            {
                return Device.VcgCommands.H2StateInfo.EvacHalted 
                    || Device.VcgCommands.H2StateInfo.CycleHalted 
                    || Device.VcgCommands.H2StateInfo.LimitSwitchHalted
                    || Device.VcgCommands.H2StateInfo.PlotHalted;
            }

            /// <summary>
            /// LockCycleEvac is checked twice. CCI locks count only when a CCI module is present.
            /// </summary>
            private bool IsLockAsserted()
            {
                return Device.VcgCommands.H2ControlCommands.LockCycleEvac
                    || Device.VcgCommands.H2ControlCommands.LockCycleStart
                    || Device.VcgCommands.H2ControlCommands.LockPlotStart
                    || (Device.CciModule?.LockCycleStart ?? false)
                    || (Device.CciModule?.LockWeighBucket ?? false)
                    || Device.VcgCommands.H2ControlCommands.LockCycleEvac;
            }

            /// <summary>
            /// Block until the current sub-sample completes.
            /// </summary>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void wait_subsample_complete(int timeout = DefaultTimeout)
            {
                // While a halt or lock is present the wait is unbounded. Locks are expected to
                // hold the sub-sample as long as they stay in place.
                if (Device.VcgCommands.H2StateInfo.EvacHalted || Device.VcgCommands.H2StateInfo.CycleHalted || IsLockAsserted())
                {
                    Logger.Debug("Indefinite sub-sample timeout since lock is present");
                    timeout = int.MaxValue;
                }

                // When the wait fails with no halt present, RaiseScriptTimeout throws, so the
                // retry below only runs while IsLocked is true. The retry reuses the same timeout,
                // which may already be int.MaxValue.
                if (!Device.VcgCommands.H2StateInfo.AwaitSubSampleComplete(timeout))
                {
                    if (!IsLocked())
                    {
                        RaiseScriptTimeout(Resources.H2Control_wait_subsample_complete_Script_timed_out_while_waiting_for_subsample_completion_);
                    }
                    Logger.Info("Waiting longer for sub-sample to complete since locks are present");
                    wait_subsample_complete(timeout);
                }
            }

            /// <summary>
            /// Block until the current cycle completes.
            /// </summary>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void wait_cycle_complete(int timeout = DefaultTimeout)
            {           
                H2GrainGage grainGageDevice = Device as H2GrainGage;
                // Only timeouts of 15000 ms or less are scaled, which is treated as a default
                // script timeout. For example, with 15000 ms and 3 sub-samples the wait is 45000,
                // raised to the evacuation delay if that is larger, then plus 5000, plus 60000
                // more when any grain gage attachment is present.
                if (grainGageDevice != null && timeout <= DefaultTimeout && grainGageDevice.MaxSubSampleCount > 1)
                {
                    timeout = timeout * grainGageDevice.MaxSubSampleCount;
                    if (grainGageDevice.Commands.WeightSensor.EvacuationDelay.Value >= timeout)
                    {
                        timeout = grainGageDevice.Commands.WeightSensor.EvacuationDelay.Value;
                    }
                    timeout = timeout + 5000;
                    if (Device.AttachedDevices.OfType<IGrainGageAttachment>().Any())
                    {
                        // we need extra time since the tare-check occurs after the evac
                        timeout = timeout + 60000;
                    }
                }

                if (IsLocked() || IsLockAsserted())
                {
                    Logger.Debug("Indefinite cycle timeout since lock is present");
                    timeout = int.MaxValue;
                }

                Logger.DebugFormatted("Awaiting cycle completion with {0} ms timeout", timeout);
                if (!Device.VcgCommands.H2StateInfo.AwaitCycleComplete(timeout))
                {
                    // PreventScriptTimeout turns a timeout into another wait instead of an abort.
                    // With no lock present, that means waiting again with the same bounded
                    // timeout, repeated until the cycle completes.
                    if (!IsLocked() && !PreventScriptTimeout)
                    {
                        RaiseScriptTimeout(Resources.H2Control_wait_cycle_complete_Script_timed_out_while_waiting_for_cycle_data_);
                        return;
                    }
                    Logger.InfoFormatted("Waiting longer for cycle to complete since locks are present");
                    wait_cycle_complete(timeout);
                }
            }

            /// <summary>
            /// Wait until the current cycle data is received.
            /// </summary>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void wait_cycle_data(int observer = 1)
            {
                Logger.Debug($"Awaiting cycle data received via script. currentCycle {Device.CurrentCycle}");
                Device.AwaitDataReceived(GrainGageDataType.Cycle, Device.CurrentCycle, observer);
            }

            /// <summary>
            /// Wait until the current plot data is received.
            /// </summary>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void wait_plot_data(int observer = 1)
            {
                Logger.Debug($"Awaiting plot data received via script.");
                Device.AwaitDataReceived(GrainGageDataType.Plot, Device.CurrentPlot, observer);
            }

            /// <summary>
            /// Block until the current plot completes (includes tare check).
            /// </summary>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void wait_plot_complete(bool isRight = false, int timeout = DefaultTimeout)
            {
                H2GrainGage grainGageDevice = Device as H2GrainGage;
                if (grainGageDevice != null)
                {
                    // if it's a default script timeout and multiple subsamples, we'll need to multiple by sub-samples
                    if (timeout <= DefaultTimeout && grainGageDevice.MaxSubSampleCount > 1)
                    {
                        timeout = timeout * grainGageDevice.MaxSubSampleCount;
                    }
                    // if it's a evac delay more than the plot timeout then we'll use it
                    if (grainGageDevice.Commands.WeightSensor.EvacuationDelay.Value >= timeout)
                    {
                        timeout = grainGageDevice.Commands.WeightSensor.EvacuationDelay.Value + 3000;
                    }

                    if (IsLocked() || IsLockAsserted())
                    {
                        Logger.Info("Indefinite plot timeout since lock is present");
                        timeout = int.MaxValue;
                    }
                }

                Logger.DebugFormatted("Waiting {0} ms for plot complete", timeout);
                if (!Device.VcgCommands.H2StateInfo.AwaitPlotCompletion(timeout, isRight))
                {
                    // A pending or running flush counts like a lock. The wait is repeated instead
                    // of aborting the script.
                    if (!IsLocked() && !Device.VcgCommands.H2StateInfo.FlushPending && !Device.VcgCommands.H2StateInfo.Flushing)
                    {
                        RaiseScriptTimeout(Resources.H2Control_wait_plot_complete_Script_timed_out_while_waiting_for_plot_completion_);
                    }
                    else
                    {
                        Logger.Info("Waiting longer for locks to be removed or flush to complete so plot can finish");
                        wait_plot_complete(isRight, timeout);
                    }
                }
                // This is also logged after a retried wait finishes, so one call can log it more
                // than once.
                Logger.DebugFormatted("Finished awaiting script plot complete");
            }

            public void RaiseScriptTimeout(string errorMessage)
            {
                Logger.Error("Script aborted");
                // Throwing ends the script, so callers do not continue past this point.
                throw new Scripting.ScriptException(errorMessage);
            }

            /// <summary>
            /// Close an actuator and block until the command is completed.
            /// </summary>
            /// <param name="actuator"></param>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void close([NotNull] ActuatorCommands actuator, int timeout = DefaultTimeout)
            {
                Logger.InfoFormatted("Closing {0}.", actuator.Name);
                actuator.Close().Wait(true, timeout); ;
                AwaitExternalProcesses(timeout);
            }

            /// <summary>
            /// Open an actuator and block until the command is completed.
            /// </summary>
            /// <param name="actuator"></param>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void open([NotNull] ActuatorCommands actuator, int open_state_time = -1, int timeout = DefaultTimeout)
            {
                Logger.InfoFormatted("Opening {0}.", actuator.Name);
                actuator.Open().Wait(true, timeout);

                // Intelisort/Gate scripts were using a time to evaluate open; retaining that method here
                if (open_state_time == -1)
                    wait_for_open_state(actuator);
                else if (open_state_time > 0)
                    Thread.Sleep(open_state_time);

                AwaitExternalProcesses(timeout);
            }

            /// <summary>
            /// Cycle an actuator and block until the command is completed.
            /// </summary>
            /// <param name="actuator"></param>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void cycle([NotNull] ActuatorCommands actuator, int timeout = DefaultTimeout)
            {
                Logger.InfoFormatted("Cycling {0}.", actuator.Name);
                DeviceComandExtensions.Wait(actuator.Cycle(), true, timeout);
                AwaitExternalProcesses(timeout);
            }

            /// <summary>
            /// Cycle the attached Grain Gage System. Will use default timeout if the default timeout is used as the function call.
            /// When a cycle request is sent through, it will wait until the following needs to occur: 
            /// a.) Check cycle weigh status to see if device is currently weighing, an evac is occuring, or a grain gage cycle is processing first
            /// b.) Cycle Command is sent
            /// c.) If blocking is desired, it will wait until the cycle is has completed
            /// d.) Check if an external process is currently processing, and wait until it has completed, if that is occuring.
            /// </summary>
            /// <param name="block">Whether to block until completion.</param>
            /// <param name="timeout">Timeout.</param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void cycle(bool block = false, bool isRight = false, int timeout = DefaultTimeout)
            {
                H2GrainGage grainGageDevice = Device as H2GrainGage;
                if (grainGageDevice != null)
                {
                    // Scaling starts above 2 sub-samples here, but above 1 in the wait methods.
                    // Precedence makes this (15000 × count) − 1. For example, 3 sub-samples gives
                    // 44999. Any timeout passed by the caller is replaced.
                    if (grainGageDevice.MaxSubSampleCount > 2)
                    {
                        timeout = DefaultTimeout * grainGageDevice.MaxSubSampleCount - 1;
                    }
                    if (Device.HaltOnTareWarning || grainGageDevice.HaltOnLimitSwitchTimeout)
                    {
                        // since the VCG has an additional tare check step after plot/evac, we need to double 
                        timeout = (Math.Max(timeout * 2, 30_000));
                    }
                    if (grainGageDevice.Commands.WeightSensor.EvacuationDelay.Value >= timeout)
                    {
                        // Here the evacuation delay is added to the timeout, while the wait
                        // methods replace the timeout with it.
                        timeout = timeout + grainGageDevice.Commands.WeightSensor.EvacuationDelay.Value;
                    }
                }

                var sw = Stopwatch.StartNew();

                Device.Logger.InfoFormatted("cycle requested via script with timeout {0}", timeout);
                // CycleRight must be set before the request is sent, so that the request goes to
                // the chosen side.
                Device.VcgCommands.H2ControlCommands.CycleRight = isRight;
                CommandHandler.Wait(Device.VcgCommands.H2ControlCommands.Send(Rpdo1Command.Commands.CycleRequest), true, timeout);

                if (block)
                {
                    // The adjusted timeout is passed on, and the wait methods may scale it again
                    // because of their own 15000 ms threshold checks.
                    wait_cycle_complete(timeout);
                    if (Device.CollectionMode == CollectionMode.Plot)
                    {
                        wait_plot_complete(isRight, timeout);
                    }
                    Device.Logger.InfoFormatted("script cycle request completed in {0} ms", sw.ElapsedMilliseconds);
                }
                AwaitExternalProcesses(timeout);
            }
            public void get_plot_data(bool lockEvac = true, int timeout = DefaultTimeout)
            {
                if (lockEvac)
                {
                    Device.VcgCommands.H2ControlCommands.Lock(CycleLock.LockCycleEvac);
                }
                var sw = Stopwatch.StartNew();
                Device.Logger.InfoFormatted("requesting cycle start via script with evac lock {0} timeout: {1}", lockEvac, timeout);
                // The handler is attached before the cycle request is sent, so a start event
                // raised right after the send is not missed. A release left over from an earlier
                // call that timed out is cleared first.
                _canContinue.Reset();
                _cycleStarted = false;
                Device.VcgCommands.H2StateInfo.VCGCycleStart += H2StateInfo_OnVCGCycleStart;
                // The request always uses DefaultTimeout. The timeout parameter is not passed to
                // it.
                CommandHandler.Wait(Device.VcgCommands.H2ControlCommands.Send(Rpdo1Command.Commands.CycleRequest), true, DefaultTimeout);

                // This waits for the Task started from the cycle-start event. If no event with
                // IsStart arrives within timeout, the script is aborted; a cycle that has started
                // is waited for until its data is in. Reset after the wait re-arms the shared
                // static event for the next call.
                if (!_canContinue.WaitOne(timeout) && !_cycleStarted)
                {
                    Device.VcgCommands.H2StateInfo.VCGCycleStart -= H2StateInfo_OnVCGCycleStart;
                    RaiseScriptTimeout(Resources.H2Control_wait_cycle_complete_Script_timed_out_while_waiting_for_cycle_data_);
                }
                _canContinue.WaitOne();
                _canContinue.Reset();
                Device.Logger.InfoFormatted("script cycle request completed in {0} ms", sw.ElapsedMilliseconds);
                Device.VcgCommands.H2StateInfo.VCGCycleStart -= H2StateInfo_OnVCGCycleStart;
            }

            private void H2StateInfo_OnVCGCycleStart(object sender, VCGCycleEventArgs e)
            {
                
                if (e.IsStart)
                {
                    _cycleStarted = true;
                    Task.Run(() =>
                    {
                        // The argument fills the observer parameter, not a timeout.
                        wait_cycle_data(DefaultTimeout);
                        _canContinue.Set();
                    });
                }
            }
            
            /// <summary>
            /// Completes plot data and tare checks
            /// </summary>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void complete_plot_data_and_tare_check(int timeout = DefaultTimeout)
            {
                // Any asserted lock, including CCI locks, leads to removal of only the cycle evac
                // lock. The others stay in place, and wait_plot_complete will then wait without a
                // limit.
                if (IsLockAsserted())
                {
                    Device.Logger.Info("requesting removal of cycle evac lock via script.");
                    Device.VcgCommands.H2ControlCommands.Unlock(CycleLock.LockCycleEvac);
                }

                if (Device.CollectionMode == CollectionMode.Plot)
                {
                    wait_plot_complete(false, timeout);
                }
                AwaitExternalProcesses(timeout);
            }

            public void wait_for_open_state(ActuatorCommands actuator)
            {
                if (actuator.OpenStateTime > 0)
                {
                    Thread.Sleep(actuator.OpenStateTime);
                }
            }

            /// <summary>
            /// Close the specified actuators and block until they have completed.
            /// </summary>
            /// <param name="actuators"></param>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void close_multiple(IList<ActuatorCommands> actuators, int timeout = DefaultTimeout)
            {
                ExecuteMultiple(actuators.Select(localActuator => new Func<IDeviceCommandResult>(() =>
                {
                    Logger.InfoFormatted("Closing {0}.", localActuator.Name);
                    return localActuator.Close();
                })).ToList(), timeout);
            }

            /// <summary>
            /// Cycle the specified actuators and block until they have completed.
            /// </summary>
            /// <param name="actuators"></param>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void cycle_multiple(IList<ActuatorCommands> actuators, int timeout = DefaultTimeout)
            {
                ExecuteMultiple(actuators.Select(localActuator => new Func<IDeviceCommandResult>(() =>
                {
                    Logger.InfoFormatted("Cycling {0}.", localActuator.Name);
                    return localActuator.Cycle();
                })).ToList(), timeout);
            }

            /// <summary>
            /// Perform the specified tuple(Actuator, Commad).
            /// </summary>
            /// <param name="actuations"></param>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void multiple(IList<PythonTuple> actuations, int timeout = DefaultTimeout)
            {
                IList<Func<IDeviceCommandResult>> commands = new List<Func<IDeviceCommandResult>>();
                foreach (PythonTuple actuation in actuations)
                {
                    // Each tuple must be (actuator, mode). A wrong type or a missing element
                    // throws an invalid cast or index error. Mode values other than OPEN, CLOSE
                    // and CYCLE are skipped without any message.
                    ActuatorCommands localActuator = (ActuatorCommands)actuation[0];
                    int functionType = (int)actuation[1];
                    switch (functionType)
                    {
                        case OPEN:
                            // The commands are only built here. ExecuteMultiple invokes them, so
                            // the log lines appear when the commands are sent, and again on each
                            // retry.
                            commands.Add(() =>
                            {
                                Logger.InfoFormatted("Opening {0}.", localActuator.Name);
                                return localActuator.Open();
                            });
                            break;
                        case CLOSE:
                            commands.Add(() =>
                            {
                                Logger.InfoFormatted("Closing {0}.", localActuator.Name);
                                return localActuator.Close();
                            });
                            break;
                        case CYCLE:
                            commands.Add(() =>
                            {
                                Logger.InfoFormatted("Cycling {0}.", localActuator.Name);
                                return localActuator.Cycle();
                            });
                            break;
                    }
                }
                ExecuteMultiple(commands, timeout);
            }

            /// <summary>
            /// Open the specified actuators and block until they have completed.
            /// </summary>
            /// <param name="actuators"></param>
            /// <param name="timeout"></param>
            /// <remarks>Added as a convenience python script helper function.</remarks>
            public void open_multiple(IList<ActuatorCommands> actuators, int timeout = DefaultTimeout)
            {
                ExecuteMultiple(actuators.Select(localActuator => new Func<IDeviceCommandResult>(() =>
                {
                    Logger.InfoFormatted("Opening {0}.", localActuator.Name);
                    return localActuator.Open();
                })).ToList(), timeout);
            }

            protected void AwaitExternalProcesses(int timeout = DefaultTimeout)
            {
                // Script may send a cycle, completes, the plot completes, and this occurs before the processing instance has completed,
                // therefore we must defer cycling until the data has been processed.
                if (Device.AttachedDataProcessingHandle?.WaitOne(timeout) == false)
                {
                    Logger.Error("Timeout awaiting external process to complete.");
                    Device.NotifyWarningOccurred(new WarningEventArgs(Resources.H2Control_AwaitExternalProcesses_Timeout_awaiting_data_to_be_processed_before_advancing_the_script));
                }
            }

            private void ExecuteMultiple(IList<Func<IDeviceCommandResult>> commands, int timeout)
            {
                // A null or empty list returns before AwaitExternalProcesses, so nothing waits on
                // external processing in that case.
                if (commands == null || commands.Count == 0)
                {
                    return;
                }

                // Work on a copy so the caller's list is untouched. Each pass shrinks to the
                // commands that got NoResponse, and the loop ends when a pass leaves none to
                // retry. A command that never answers keeps the loop going.
                List<Func<IDeviceCommandResult>> remaining = new List<Func<IDeviceCommandResult>>(commands);
                while (remaining.Count > 0)
                {
                    // Each pass re-invokes every remaining command factory, so a command that got
                    // NoResponse is sent again rather than just waited on again. Result positions
                    // in Item2 are matched to commands by index.
                    var result = CommandHandler.WaitOnMultipleResults(remaining.Select(command => command.Invoke()).ToList(), true, timeout);

                    // TimedOut and Aborted apply to the whole batch and end the script at once.
                    // Retries never get past these two results.
                    if (result.Item1 == CommandHandlerWaitResult.TimedOut)
                    {
                        Logger.ErrorFormatted("Script timed out");
                        throw new Scripting.ScriptException(Resources.H2Control_ExecuteMultiple_Script_timed_out);
                    }
                    if (result.Item1 == CommandHandlerWaitResult.Aborted)
                    {
                        Logger.Error("Script was aborted");
                        throw new Scripting.ScriptException(Resources.H2Control_ExecuteMultiple_Script_was_aborted_);
                    }
                    List<Func<IDeviceCommandResult>> retry = new List<Func<IDeviceCommandResult>>();
                    for (int i = 0; i < remaining.Count; i++)
                    {
                        // Fewer results than commands means the position of the missing results is
                        // unknown, so the whole batch fails instead of guessing which command to
                        // retry.
                        if (i >= result.Item2.Count)
                        {
                            Logger.Error("The command index did not exist in the command results.  The command likely did not complete successfully or timed out.");
                            throw new Scripting.ScriptException(Resources.H2Control_ExecuteMultiple_The_script_commands_timed_out);
                        }
                        CommandHandlerWaitResult commandResult = result.Item2[i];
                        // Only NoResponse is retried. Any other non-Completed result is logged and
                        // dropped, so the call still returns normally.
                        if (commandResult == CommandHandlerWaitResult.NoResponse)
                        {
                            retry.Add(remaining[i]);
                        }
                        else if (commandResult != CommandHandlerWaitResult.Completed)
                        {
                            Logger.WarnFormatted("A script command did not complete successfully: {0}", commandResult);
                        }
                    }

                    if (retry.Count > 0)
                    {
                        Logger.WarnFormatted("Retrying {0} script commands", retry.Count);
                    }

                    remaining = retry;
                }

                // This runs with the default timeout, not the caller's timeout, and only after
                // every command has answered.
                AwaitExternalProcesses();
            }
        }
    }
}
