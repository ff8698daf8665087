/*
 * Builds the list of actuators that can be opened or closed by hand and drives those manual
 * actions through two commands. The constructor wraps each eligible actuator in an
 * ActuatorViewModel and listens to its state changes so that command availability is re-queried,
 * and Cleanup undoes both. Opening or closing logs the action and starts the device command with a
 * callback. It then runs a watchdog on a worker task that waits for the command result and for the
 * pending flags to clear. On failure or timeout the watchdog shows an error toast and resets the
 * pending state, and in every case it finally re-queries command availability.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ELBELIA.Alta;
using ELBELIA.Alta.Properties;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.HM800.Modules.Actuators;
using Mvvm.Overlay.Notification;
using JS.Common.Logging;

namespace ELBELIA.Devices.HM800
{
    public partial class ActuatorControlsViewModel : ViewModelBase
    {
        #region Fields

        private readonly IApplicationServiceProvider _applicationServices;
        private readonly IPlotCollector _plotCollector;
        private ICommand _closeActuatorCmd;
        private ICommand _openActuatorCmd;
        private readonly List<ActuatorViewModel> _actuators;
        #endregion

        #region Constructors

        /// <summary>
        /// Two kinds of actuator are left out and get no state subscription: VCG kernel actuators,
        /// and gate actuators whose type is PackageHolder. Every other actuator, gate or not, is
        /// wrapped and listened to.
        /// </summary>
        public ActuatorControlsViewModel(IPlotCollector plotCollector, IEnumerable<IActuator> actuators, IApplicationServiceProvider applicationServices)
        {
            _applicationServices = applicationServices;
            _plotCollector = plotCollector;

            _actuators = new List<ActuatorViewModel>();
            foreach (IActuator actuator in actuators)
            {
                if (IsVcgKernelActuator(actuator)) continue;
                GateActuator gateActuator = actuator as GateActuator;
                if (gateActuator == null || gateActuator.ActuatorType != Modules.Actuators.ActuatorType.PackageHolder)
                {
                    _actuators.Add(new ActuatorViewModel(actuator));
                    actuator.StateChanged += OnStateChanged;
                    continue;
                }
            }
        }

        /// <summary>
        /// Any state change makes WPF re-evaluate CanOpenActuator and CanCloseActuator for the
        /// commands, queued through BeginInvokeOnUI rather than called directly.
        /// </summary>
        private void OnStateChanged(object sender, ActuatorStateChangedEventArgs e)
        {
            // invalidate commands
            Application.Current.BeginInvokeOnUI(CommandManager.InvalidateRequerySuggested);
        }

        #endregion

        #region Implementation of ICleanup

        /// <summary>
        /// Removes this view model's handler, then lets each ActuatorViewModel drop its own
        /// subscription to the same actuator.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            
            foreach (ActuatorViewModel actuatorViewModel in Actuators)
            {
                actuatorViewModel.Actuator.StateChanged -= OnStateChanged;
                actuatorViewModel.Cleanup();
            }
        }
        #endregion

        #region Properties
        public IList<ActuatorViewModel> Actuators
        {
            get
            {
                return _actuators;
            }
        }

        public ICommand CloseActuatorCommand
        {
            get
            {
                // Commands are created lazily on first read and reused afterwards; the command
                // parameter is the IActuator to act on.
                return _closeActuatorCmd ??
                       (_closeActuatorCmd = new RelayCommand<IActuator>(CloseActuator, CanCloseActuator));
            }
        }

        public ICommand OpenActuatorCommand
        {
            get
            {
                return _openActuatorCmd ??
                       (_openActuatorCmd = new RelayCommand<IActuator>(OpenActuator, CanOpenActuator));
            }
        }

        /// <summary>
        /// Closing is refused while the plot collector is cycling, for PackageHolder gates and VCG
        /// kernel actuators, and while either an open or a close is still pending, so the command
        /// stays disabled while an earlier command on that actuator is in flight.
        /// </summary>
        private bool CanCloseActuator(IActuator actuator)
        {
            if (_plotCollector != null && _plotCollector.IsCycling)
            {
                return false;
            }
            var gateActuator = actuator as GateActuator;
            if (gateActuator != null && gateActuator.ActuatorType == Modules.Actuators.ActuatorType.PackageHolder || IsVcgKernelActuator(actuator))
            {
                return false;
            }
            return !actuator.OpenPending && !actuator.ClosePending;
        }

        /// <summary>
        /// Uses the same rules as CanCloseActuator.
        /// </summary>
        private bool CanOpenActuator(IActuator obj)
        {
            if (_plotCollector != null && _plotCollector.IsCycling)
            {
                return false;
            }
            var gateActuator = obj as GateActuator;
            if (gateActuator != null && gateActuator.ActuatorType == Modules.Actuators.ActuatorType.PackageHolder || IsVcgKernelActuator(obj))
            {
                return false;
            }
            return !obj.OpenPending && !obj.ClosePending;
        }

        private void CloseActuator(IActuator obj)
        {
            _plotCollector.Logger.InfoFormatted("Manual Close {0}", obj.Name);
            var result = obj.Close(OnActuatorClosed);
            StartCommandWatchdog(obj, result);
        }

        /// <summary>
        /// Runs on a worker task so the caller returns at once. The timeout, in milliseconds, is
        /// the gate's open transition, close transition and open state times plus 1000, or 15000
        /// for non-gate actuators, and never below 3000. For example, 500 + 500 + 0 + 1000 = 2000
        /// becomes 3000. The same limit is used first for WaitOnResult and then again, measured
        /// afresh, for polling the pending flags.
        /// </summary>
        private async void StartCommandWatchdog(IActuator actuator, IDeviceCommandResult result)
        {
            await Task.Run(() =>
            {
                var gate = actuator as GateActuator;
                int cmdTimeout;
                if (gate != null)
                {
                    cmdTimeout = gate.OpenTransitionTime + gate.CloseTransitionTime + gate.OpenStateTime + 1000; // 1 seconds of slop
                }
                else
                {
                    cmdTimeout = 15000; // 15 seconds for regular actuators (i.e. weight pan package lift)
                }
                cmdTimeout = Math.Max(3000, cmdTimeout);  // minimum of 3 seconds.

                var cmdHandlerResult = ELBELIA.Devices.Commands.CommandHandler.WaitOnResult(result, true, cmdTimeout);
                // A result that is not Completed, or one that carries an exception, counts as a
                // failure. The toast prefers the exception message over the wait result, and
                // ResetPending clears the flags so the commands can be enabled again.
                if (cmdHandlerResult != ELBELIA.Devices.Commands.CommandHandlerWaitResult.Completed || result.Exception != null)
                {
                    _plotCollector.Logger.Warn(string.Format("Actuator command failed: {0}", cmdHandlerResult), result.Exception);
                    string msg = result.Exception != null ? result.Exception.Message : cmdHandlerResult.ToString();
                    ToastNotification.SendError(
                        string.Format(
                            Resource.ActuatorControlsViewModel_StartCommandWatchdog_Failed_to_actuate__0__ + "\n\n{1}",
                            actuator.Name, msg),
                        Resource.ActuatorControlsViewModel_StartCommandWatchdog_Actuator_Command_Failed);
                    actuator.ResetPending();
                    return;
                }

                var sw = Stopwatch.StartNew();
                // The command has finished but the actuator may still report a transition, so this
                // polls every 50 ms until both pending flags clear; on timeout the toast names the
                // verb of whichever action is still pending.
                while (actuator.ClosePending || actuator.OpenPending)
                {
                    if (sw.ElapsedMilliseconds > cmdTimeout)
                    {
                        string action;
                        if (actuator.OpenPending)
                        {
                            action = actuator.OpenVerb;
                        }
                        else if (actuator.ClosePending)
                        {
                            action = actuator.CloseVerb;
                        }
                        else
                        {
                            action = "unknown";
                        }

                        actuator.ResetPending();

                        ToastNotification.SendError(
                            string.Format(
                                Resource.ActuatorControlsViewModel_StartCommandWatchdog_Pending_actuation___0___never_completed_on___1__, action,
                                actuator.Name), Resource.ActuatorControlsViewModel_StartCommandWatchdog_Actuator_Command_Failed);
                        break;
                    }

                    Thread.Sleep(50);
                }
            });

            // Runs after the worker task ends, on whatever context the await resumes on, so the
            // buttons reflect the final pending state.
            CommandManager.InvalidateRequerySuggested();
        }

        private void OnActuatorClosed(IDeviceCommandResult devicecommandresult)
        {
            Invalidate();
        }

        private void OnActuatorOpened(IDeviceCommandResult devicecommandresult)
        {
            Invalidate();
        }

        /// <summary>
        /// VCG (H2) kernel actuators are not manual controls either.
        /// </summary>
        private static bool IsVcgKernelActuator(IActuator actuator)
        {
            var vcgActuator = actuator as VCG.IVCGActuator;
            return vcgActuator != null && vcgActuator.ActuatorType == VCG.ActuatorType.Kernel;
        }

        private void Invalidate()
        {
            Application.Current.BeginInvokeOnUI(CommandManager.InvalidateRequerySuggested);
        }

        private void OpenActuator(IActuator obj)
        {
            _plotCollector.Logger.InfoFormatted("Manual Open {0}", obj.Name);
            var result = obj.Open(OnActuatorOpened);
            StartCommandWatchdog(obj, result);
        }
        #endregion
    }
}
