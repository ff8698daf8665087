/*
 * Presents a device's actuators as bindable view models and lets the user open or close them by
 * hand through two relay commands. The constructor wraps each actuator except Kernel-type ones in
 * an ActuatorViewModel and subscribes to its StateChanged event, and Cleanup detaches that same
 * set. An open or close command logs the request, starts the operation with a completion callback,
 * and passes the returned result to StartCommandWatchdog. StartCommandWatchdog waits on a worker
 * thread and shows an error toast when the command fails or leaves the actuator pending. Actuator
 * state changes and finished watchdogs both trigger a WPF command requery, so the CanExecute
 * checks run again.
 */
namespace ELBELIA.Devices
{
    using ELBELIA.Alta;
    using ELBELIA.Alta.Logging;
    using ELBELIA.Devices.Actuators;
    using ELBELIA.Devices.Commands;
    using ELBELIA.Devices.VCG;
    using ELBELIA.Devices.VCG.Commands;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using System.Windows;

    public partial class ActuatorControlsViewModel : ViewModelBase
    {
        private readonly IApplicationServiceProvider _applicationServices;
        private readonly IPlotCollector _plotCollector;
        /// <summary>
        /// Holds only the non-Kernel actuators; Cleanup walks this list, so every actuator
        /// subscribed in the constructor is also detached there.
        /// </summary>
        private readonly List<ActuatorViewModel> _actuators;
        private ICommand _closeActuatorCmd;
        private ICommand _openActuatorCmd;

        public ActuatorControlsViewModel(IPlotCollector plotCollector, IEnumerable<IActuator> actuators,
                                         IApplicationServiceProvider applicationServices)
        {
            _applicationServices = applicationServices;
            _plotCollector = plotCollector;
            _actuators = new List<ActuatorViewModel>();

            foreach (var actuator in actuators)
            {
                var vcgActuator = actuator as IVCGActuator;
                // Kernel-type VCG actuators are skipped entirely and get no view model and no
                // StateChanged handler; actuators that are not IVCGActuator are always kept.
                if (vcgActuator != null && vcgActuator.ActuatorType == ActuatorType.Kernel) continue;

                _actuators.Add(new ActuatorViewModel(actuator));
                actuator.StateChanged += OnStateChanged;
            }
        }
        
        public IList<ActuatorViewModel> Actuators
        {
            get { return _actuators; }
        }

        public ICommand CloseActuatorCommand
        {
            // Created on first access and reused; the bound command parameter must be an
            // IActuator, and CanCloseActuator is checked before CloseActuator runs.
            get { return _closeActuatorCmd ?? (_closeActuatorCmd = new RelayCommand<IActuator>(CloseActuator, CanCloseActuator)); }
        }

        public ICommand OpenActuatorCommand
        {
            get { return _openActuatorCmd ?? (_openActuatorCmd = new RelayCommand<IActuator>(OpenActuator, CanOpenActuator)); }
        }

        public override void Cleanup()
        {
            base.Cleanup();

            foreach (var vm in Actuators)
            {
                vm.Actuator.StateChanged -= OnStateChanged;
                vm.Cleanup();
            }
        }

        private bool CanCloseActuator(IActuator actuator)
        {
            // Manual actuation is blocked while the plot collector is cycling; a null collector
            // does not block it.
            if (_plotCollector != null && _plotCollector.IsCycling)
            {
                return false;
            }

            // Kernel actuators are rejected again here because the command parameter can be any
            // IActuator, not only one from the filtered list.
            var vcgActuator = actuator as IVCGActuator;
            if (vcgActuator != null && vcgActuator.ActuatorType == ActuatorType.Kernel)
            {
                return false;
            }

            // Allowed only when neither an open nor a close is pending, so a second command cannot
            // be issued on top of one still in flight.
            return !actuator.OpenPending && !actuator.ClosePending;
        }

        private bool CanOpenActuator(IActuator obj)
        {
            if (_plotCollector != null && _plotCollector.IsCycling)
            {
                return false;
            }

            var vcgActuator = obj as IVCGActuator;
            if (vcgActuator != null && vcgActuator.ActuatorType == ActuatorType.Kernel)
            {
                return false;
            }

            // Same rules as CanCloseActuator; both directions share the pending check, so a
            // pending close also blocks opening.
            return !obj.OpenPending && !obj.ClosePending;
        }

        private void CloseActuator(IActuator obj)
        {
            _plotCollector.Logger.InfoFormatted("Manual Close {0}", obj.Name);
            // Close starts the operation and returns a result object at once; OnActuatorClosed is
            // the completion callback, and the watchdog tracks the same result separately.
            var result = obj.Close(OnActuatorClosed);
            StartCommandWatchdog(obj, result);
        }

        /// <summary>
        /// async void, so the command handler returns immediately; the waiting happens on a
        /// thread-pool thread through Task.Run.
        /// </summary>
        private async void StartCommandWatchdog(IActuator actuator, IDeviceCommandResult result)
        {
            await Task.Run(() =>
            {
                var waitResult = CommandHandler.WaitOnResult(result, true);
                // Any outcome other than Completed, or a Completed result that carries an
                // exception, counts as failure. It is logged and shown as an error toast with the
                // exception message, or the wait result name if there is none. The pending flags
                // are reset so the commands become available again.
                if (waitResult != CommandHandlerWaitResult.Completed || result.Exception != null)
                {
                    _plotCollector.Logger.Warn($"Actuator command failed: {waitResult}", result.Exception);
                    
                    var error = result.Exception?.Message ?? waitResult.ToString();                    
                    Mvvm.Overlay.Notification.ToastNotification.SendError(
                        string.Format(Alta.Properties.Resource.ActuatorControlsViewModel_StartCommandWatchdog_Failed_to_actuate__0__ + "\n\n{1}", actuator.Name, error),
                        Alta.Properties.Resource.ActuatorControlsViewModel_StartCommandWatchdog_Actuator_Command_Failed);
                    actuator.ResetPending();
                    return;
                }
                else
                {
                    // A Completed command that still leaves OpenPending or ClosePending set means
                    // the actuation never finished; the flag is reset and the toast names OpenVerb
                    // when opening, otherwise CloseVerb.
                    if (actuator.OpenPending || actuator.ClosePending)
                    {
                        var action = actuator.OpenPending ? actuator.OpenVerb
                                   : actuator.ClosePending ? actuator.CloseVerb
                                   : "unknown";

                        actuator.ResetPending();

                        Mvvm.Overlay.Notification.ToastNotification.SendError(
                            string.Format(Alta.Properties.Resource.ActuatorControlsViewModel_StartCommandWatchdog_Pending_actuation___0___never_completed_on___1__, action, actuator.Name),
                            Alta.Properties.Resource.ActuatorControlsViewModel_StartCommandWatchdog_Actuator_Command_Failed);
                    }
                }

                // Reached only on the completion path; the failure branch returns before this
                // pause.
                Thread.Sleep(50);
            });

            // Runs after the await, on the context the command was invoked from, so
            // CanCloseActuator and CanOpenActuator are evaluated again once the watchdog ends.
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

        private void OpenActuator(IActuator obj)
        {
            _plotCollector.Logger.InfoFormatted("Manual Open {0}", obj.Name);
            var result = obj.Open(OnActuatorOpened);
            StartCommandWatchdog(obj, result);
        }

        private void OnStateChanged(object sender, ActuatorStateChangedEventArgs e)
        {
            // The requery is queued through Application.Current.BeginInvokeOnUI instead of being
            // called on whatever thread raised StateChanged.
            Application.Current.BeginInvokeOnUI(CommandManager.InvalidateRequerySuggested);
        }
    }

    /// <summary>
    /// Pass-through wrapper: every property reads the wrapped actuator live, and the only change
    /// notifications come from its StateChanged event.
    /// </summary>
    public class ActuatorViewModel : ViewModelBase
    {
        private readonly IActuator _actuator;

        public ActuatorViewModel(IActuator actuator)
        {
            // Null is rejected up front because the constructor subscribes to the actuator's event
            // immediately.
            if (actuator == null) throw new ArgumentNullException("actuator");

            _actuator = actuator;
            _actuator.StateChanged += WhenActuatorStateChanges;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // Detaches only this wrapper's own handler; ActuatorControlsViewModel removes its
            // separate handler before calling this.
            _actuator.StateChanged -= WhenActuatorStateChanges;
        }

        /// <summary>
        /// Only IsClosed, IsOpen and State are raised again; bindings to Name, OpenVerb or
        /// CloseVerb are not notified when the actuator changes.
        /// </summary>
        private void WhenActuatorStateChanges(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => IsClosed);
            RaisePropertyChanged(() => IsOpen);
            RaisePropertyChanged(() => State);
        }

        public string CloseVerb
        {
            get { return _actuator.CloseVerb; }
        }

        public bool IsClosed
        {
            get { return _actuator.IsClosed; }
        }

        public bool IsOpen
        {
            get { return _actuator.IsOpen; }
        }

        public string OpenVerb
        {
            get { return _actuator.OpenVerb; }
        }

        public ActuatorState State
        {
            get { return _actuator.State; }
        }

        /// <summary>
        /// Reference to the actuator.
        /// </summary>
        public IActuator Actuator
        {
            get { return _actuator; }
        }

        public string Name
        {
            get { return _actuator.Name; }
        }
    }
}
