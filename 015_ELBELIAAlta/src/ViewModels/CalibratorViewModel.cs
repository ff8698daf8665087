/*
 * Runs a calibration lightbox. When it loads, it starts the calibrator on a worker thread, waits
 * at most MaxTime seconds for the first step, and copies that step's message, data, settings and
 * video into bindable properties. Each Transition saves the valid settings, asks the current step
 * for the next one within ten seconds, and swaps it in through UpdateState, which moves event
 * handlers from the old step to the new one. Errors and timeouts set HasError and ErrorMessage,
 * which enables Back to cancel and restart. Finish completes the calibration, optionally tares the
 * device, and hides the view. Taring, diagnostics and setting descriptions depend on which
 * interfaces the device object implements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Mvvm.Overlay.Lightboxes;
using ELBELIA.Alta.Properties;
using ELBELIA.Alta.Setup;
using ELBELIA.Alta.ViewModels.Setup;
using ELBELIA.Alta.Views;
using ELBELIA.Alta.Views.Controls;
using ELBELIA.Devices;
using ELBELIA.Devices.Calibration;
using ELBELIA.Devices.DeviceProperties;
using JS.Common.Logging;
using ICustomCalibrationViewModel = ELBELIA.Devices.Calibration.ICustomCalibrationViewModel;
using DeviceSettingViewModel = ELBELIA.Alta.ViewModels.Setup.DeviceSettingViewModel;
using JS.Common;
using JS.Common.Extensions;
using Notification = Mvvm.Overlay.Notification;
using Mvvm.Overlay;

namespace ELBELIA.Alta.ViewModels
{
    public class CalibratorViewModel : GenericLightboxViewModel<CalibratorViewModel.LightboxPayload>
    {
        /// <summary>
        /// Carries what OnLightboxLoad reads: the device object, the calibrator and an optional
        /// start delegate.
        /// </summary>
        public class LightboxPayload
        {
            public LightboxPayload(object pluginInterface, ICalibrator calibrator, Func<ICalibrator, CalibrationState> startProc = null)
            {
                this.Calibrator = calibrator;
                this.PluginInterface = pluginInterface;
                this.StartProc = startProc;
            }

            /// <summary>
            /// When null, StartCalibration on the calibrator produces the first step; otherwise
            /// this delegate receives the calibrator and returns that step instead.
            /// </summary>
            public Func<ICalibrator, CalibrationState> StartProc { get; set; }

            public object PluginInterface { get; }
            public ICalibrator Calibrator { get; }
        }
        /// <summary>
        /// Number of seconds StartCalibration waits for the first step before reporting a timeout.
        /// </summary>
        const int MaxTime = 10;


        #region Fields

        private readonly ILogger _logger;

        private ICommand _backCommand;
        private ICalibrator _calibrator;
        /// <summary>
        /// A value latched from the step in UpdateState and OnCalibrationStatePropertyChanged; the
        /// CanTransition getter ORs it with the live value from the current step.
        /// </summary>
        private bool _canTransition;
        private ICalibrationState _currentState;

        // Used to keep track of the current visible area of the view.
        private CalibrationVisibleView _currentView;
        private IList<DevicePropertyViewModel> _dataProperties;
        /// <summary>
        /// Kept as object because each feature tests it for a different interface: ITarableDevice
        /// for taring, IDiagnosticsProvider for the diagnostics view, and IDevice or
        /// ISettingsProvider for setting descriptions.
        /// </summary>
        private object _device;
        private string _errorMessage;
        private ICommand _finishCommand;
        private bool _hasError;
        private string _message;
        private ObservableCollection<Tuple<IDeviceSetting, IPersistableSetupItem>> _settingProperties;
        private ICommand _tareCommand;
        private bool _taring;
        private ICommand _toggleViewCommand;
        /// <summary>
        /// Created anew by each Transition with a ten-second timeout; it bounds only the wait, not
        /// the step's own work.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        private ICommand _transitionCommand;
        private bool _transitioning;
        private string _transitionMessage;
        private string _videoPath;
        private Func<ICalibrator, CalibrationState> _startProc;
        /// <summary>
        /// Taken from the device in UpdateState and passed to every setting view model that
        /// UpdateState or UpdateSettings creates.
        /// </summary>
        private IDescriptionProvider _settingsProviderDescriptionProvider;

        #endregion

        #region Constructors

        public CalibratorViewModel(ILogger logger)
        {
            if (logger == null) throw new ArgumentNullException(nameof(logger));

            _logger = logger;
        }

        #endregion

        #region Properties

        public ICalibrationState CurrentState
        {
            get {return _currentState;}
            set
            {
                // Set returns true only when the value actually changes, so HasPortraitVideo is
                // re-evaluated only on a real step change.
                if (Set(ref _currentState, value))
                {
                    RaisePropertyChanged(nameof(HasPortraitVideo));
                }
            }
        }

        public ICommand BackCommand
        {
            get
            {
                // Back is enabled only while HasError is true. It cancels the current run and
                // starts a new one.
                return _backCommand ??
                       (_backCommand = new RelayCommand(Restart, CanRestart));
            }
        }


        public bool CanTransition
        {
            get 
            {
                // The property reads true if either the latched value or the live step says so.
                // For example, with _canTransition false and a step whose CanTransition is true,
                // it returns true. It returns false only when both are false or no step exists.
                if (_canTransition) return true;
                return CurrentState?.CanTransition ?? false;
            }
            private set
            {
                _canTransition = value;
                RaisePropertyChanged(() => CanTransition);
            }
        }

        public CalibrationVisibleView CurrentView
        {
            get { return _currentView; }
            set
            {
                _currentView = value;
                RaisePropertyChanged(()=> CurrentView);
            }
        }

        public IList<DevicePropertyViewModel> DataProperties
        {
            get { return _dataProperties; }
            private set
            {
                // Old view models are cleaned up before they are replaced, so UpdateState and Hide
                // never leave the previous step's data items alive.
                if (_dataProperties != null)
                {
                    foreach (var dataProp in _dataProperties)
                    {
                        dataProp.Cleanup();
                    }
                }

                _dataProperties = value;
                RaisePropertyChanged(()=>DataProperties);
                RaisePropertyChanged(()=>HasData);
            }
        }

        public string Title
        {
            // Maybe this should be something else, but this class bending another
            // class to this mechanism gets weird.
            get { return _calibrator == null ? string.Empty : _calibrator.Name; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage;}
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(()=>ErrorMessage);
            }
        }

        public ICommand FinishCommand
        {
            get
            {
                // Finish is enabled only under the rules in CanExitCalibration, which in practice
                // means an error or a last step that allows exit.
                return _finishCommand ??
                       (_finishCommand = new RelayCommand(FinishCalibration, CanExitCalibration));
            }
        }

        public bool HasData
        {
            get { return DataProperties != null && DataProperties.Count > 0; }
        }

        public bool HasError
        {
            get { return _hasError;}
            set
            {
                // Assigning any value, false included, also switches CurrentView to Error. Callers
                // that clear the error must set the view they want afterwards, as StartCalibration
                // does with Loading.
                _hasError = value;
                
                CurrentView = CalibrationVisibleView.Error;

                RaisePropertyChanged(() => HasError);
            }
        }

        public bool HasSettings
        {
            get { return SettingProperties != null && SettingProperties.Count > 0; }
        }

        public bool HasVideo
        {
            // The file check runs on every read, so a path whose file does not exist counts as no
            // video.
            get { return !string.IsNullOrEmpty(VideoPath) && File.Exists(VideoPath); }
        }

        public bool HasPortraitVideo
        {
            get
            {
                // Only steps of the concrete CalibrationState type can mark their video as
                // portrait; other ICalibrationState implementations always give false here.
                return HasVideo && (CurrentState as CalibrationState)?.IsPortraitVideo == true;
            }
        }

        public bool Loading
        {
            get { return CurrentView == CalibrationVisibleView.Loading; }
        }

        public string Message
        {
            get { return _message; }
            private set
            {
                _message = value;
                RaisePropertyChanged(()=> Message);
            }
        }

        public ObservableCollection<Tuple<IDeviceSetting, IPersistableSetupItem>> SettingProperties
        {
            get { return _settingProperties; }
            private set
            {
                _settingProperties = value;
                RaisePropertyChanged(()=> SettingProperties);
                RaisePropertyChanged(()=> HasSettings);
            }
        }

        private void UpdateSettings(ObservableCollection<IDeviceSetting> list)
        {
            // first iterate over the settings and detach from the ones that have been removed

            var listTest = SettingProperties.Select((s) => s.Item1).ToList();

            // Removes the tuples whose setting no longer appears in the step's list, and unhooks
            // their view models first so that removed settings stop forwarding value changes.
            // ToArray copies the matches so the collection can be changed inside the loop.
            foreach (var existing in SettingProperties.Where(s => !list.Any(l => l.Equals(s.Item1))).ToArray())
            {
                if (existing.Item2 is DeviceSettingViewModel dsvm)
                {
                    dsvm.ValueChanged -= OnSettingViewModelValueChanged;
                }

                SettingProperties.Remove(existing);
            }

            // Compares against the snapshot taken before removal to add a view model only for
            // settings that are new. For example, if the old list was A, B and the new one is B,
            // C, then A is removed and only C gets a new view model.
            foreach (var setting in list.Where(l => !listTest.Contains(l)).ToList())
                {
                    var dsvm = DeviceSettingViewModel.GetViewModel(setting, SettingWatcher,
                        _settingsProviderDescriptionProvider, _logger);
                    dsvm.ValueChanged += OnSettingViewModelValueChanged;
                    SettingProperties.Add(new Tuple<IDeviceSetting, IPersistableSetupItem>(setting, dsvm));
                }

            RaisePropertyChanged(() => HasSettings);
            RaisePropertyChanged(() => SettingProperties);
        }

        public ICommand TareCommand
        {
            get
            {
                // Tare is enabled only when the device implements ITarableDevice and neither a
                // tare nor a transition is running.
                return _tareCommand ??
                       (_tareCommand = new RelayCommand(Tare, CanTare));
            }
        }

        public bool Taring
        {
            get { return _taring;}
            set
            {
                _taring = value;
                RaisePropertyChanged(()=> Taring);
            }
        }

        public ICommand ToggleDiagnosticsCommand
        {
            get
            {
                // Switches between the calibration and diagnostics panes; CanToggleView limits it
                // to those two views.
                return _toggleViewCommand ??
                       (_toggleViewCommand = new RelayCommand(ToggleView, CanToggleView));
            }
        }

        public ICommand TransitionCommand
        {
            get { return _transitionCommand ?? (_transitionCommand = new RelayCommand(Transition, CanExecuteTransition)); }
        }

        public string TransitionMessage
        {
            get { return _transitionMessage; }
            private set
            {
                _transitionMessage = value;
                // Every message is also written to the log, so the sequence of step prompts can be
                // traced.
                _logger.InfoFormatted("_transitionMessage: {0}", _transitionMessage);
                RaisePropertyChanged(()=>TransitionMessage);
            }
        }

        public bool Transitioning
        {
            get { return _transitioning; }
            private set
            {
                _transitioning = value;
                RaisePropertyChanged(()=> Transitioning);
            }
        }

        public string VideoPath
        {
            get { return _videoPath; }
            private set
            {
                _videoPath = value;
                RaisePropertyChanged(nameof(VideoPath));
                RaisePropertyChanged(nameof(HasVideo));
                RaisePropertyChanged(nameof(HasPortraitVideo));
            }
        }
        #endregion

        #region ViewModel Implementation

        /// <summary>
        /// Replaced on each UpdateState. Its ValidChildren lists the setting view models of the
        /// current step.
        /// </summary>
        protected SettingWatcher SettingWatcher { get; set; }

        protected override bool CanCloseLightbox(ToolboxCancelledEventArgs arg)
        {
            // A tare in progress blocks closing: StopClose tells the lightbox to stay open, and
            // false reports that closing is refused.
            if (Taring)
            {
                arg.StopClose = true;

                return false;
            }

            return true;
        }

        protected override void OnLightboxLoad(CustomPayloadMessage<LightboxPayload> msg)
        {
            //----------------------------------
            // NOTE : All Calibrators require a device as an argument.
            //----------------------------------
            var payload = msg.Payload;
            // These three values must be stored before StartCalibration, because the start work
            // reads _calibrator and _startProc, and later the device checks read _device.
            _device = payload.PluginInterface;
            _calibrator = payload.Calibrator;
            _startProc = payload.StartProc;

            // The title could be set earlier, but it's set here so that the binding will kick in.
            RaisePropertyChanged(()=> Title);

            StartCalibration();
        }

        private async void Tare()
        {
            // Wraps TareAsync so that RelayCommand, which needs a void action, can run it.
            await TareAsync();
        }
        #endregion


        /// <summary>
        /// Clears the state of the VM and hides the lightbox.
        /// </summary>
        public void Hide()
        {     
            // Make sure no data is carried over into the next instance of this view.
            DataProperties = null;
            // Setting this to null also empties HasSettings, but the previous setting view models
            // are not unhooked here.
            SettingProperties = null;
            Transitioning = false;
            // Because of the HasError setter, this also sets CurrentView to Error.
            // StartCalibration sets Loading when the view is reused.
            HasError = false;
            TransitionMessage = string.Empty;
            Message = string.Empty;
            VideoPath = null;

            // Closes the lightbox with no result data. Every close path in this class, Finish
            // included, ends here.
            CurrentLightboxMessage.RequestHide(LightboxResult.NoData);
        }

        private bool CanExecuteTransition()
        {
            // Cheap state checks run first. A transition needs a step that can advance, no
            // transition already running, no error, and the calibration pane showing rather than
            // loading or diagnostics.
            if (!CanTransition || _transitioning || HasError 
                || Loading || CurrentView != CalibrationVisibleView.Calibration)
                return false;

            if (SettingProperties != null)
            {
                // Any invalid setting blocks the transition, because Transition saves only valid
                // settings and would otherwise advance without them.
                if (SettingProperties.Any((sp) => sp.Item2.IsInvalid))
                   return false;
            }

            if (CurrentState?.CustomView is IView view)
            {
                // A step with a custom view whose view model implements
                // ICustomCalibrationViewModel decides the final answer itself.
                if (view.DataContext is ICustomCalibrationViewModel custom)
                {
                    return custom.CanExecuteTransition();
                }
            }

            // With no step, this returns true only when the latched _canTransition let the earlier
            // check pass.
            return CurrentState?.CanTransition ?? true;
        }

        private bool CanExitCalibration()
        {
            // They should always have the ability to exit out of an error state.
            if (HasError) return true;

            // Can't have them exit out while the state is "canned" so to speak.
            return !_transitioning
                && !CanTransition
                && !Loading
                && CurrentState.CanExitCalibration;
        }

        private bool CanRestart()
        {
            return HasError;
        }

        private bool CanTare()
        {
            // Blocking during a transition also stops a manual tare from overlapping the tare that
            // FinishCalibration may start.
            return !_transitioning
                   && !Taring
                   && _device is ITarableDevice;
        }

        private bool CanToggleView()
        {
            // The checks exclude every view except Calibration and Diagnostics, so ToggleView
            // never reaches its default branch through this command.
            if (!(_device is IDiagnosticsProvider)) return false;
            if (CanTransition || _transitioning) return false;
            if (HasError) return false;
            if (CurrentView == CalibrationVisibleView.None || CurrentView == CalibrationVisibleView.Error) return false;
            if (CurrentView == CalibrationVisibleView.Loading) return false;
            if (Taring) return false;
            if (CurrentState?.CanToggleView == false) return false;

            return true;
        }

        private async void FinishCalibration()
        {
            try
            {
                // With an error, Finish acts as cancel. Without one, the calibrator commits the
                // result, and the device is tared only if the calibrator asks for it.
                if (!HasError)
                {
                    _calibrator.CompleteCalibration();

                    if (_calibrator.TareOnCompletion)
                    {
                        Transitioning = true;
                        TransitionMessage = Resource.Cal_TaringTransitionMessage;
                        await TareAsync();
                    }
                }
                else
                {
                    CancelCalibration();
                }
            }
            catch (Exception e)
            {
                // Failures are only logged; the finally block still hides the view, so Finish
                // always closes the lightbox.
                _logger.Error(e.Message, e);
            }
            finally
            {
                Hide();
            }
        }
        
        private async Task<CalibrationState> GetStartCalibrationState(CancellationToken cancellationToken)
        {
            // Runs the start on a worker thread so a slow device does not block the UI. The token
            // cancels the task only if it has not started yet.
            var work = Task.Run(() =>
            {
                return _startProc == null ? _calibrator.StartCalibration() : _startProc(_calibrator);
            }, cancellationToken);

            // The infinite delay completes only when the token fires, so the first task to finish
            // tells success from timeout. For example, with MaxTime 10 and a start that takes 12
            // seconds, the delay wins at 10 seconds.
            var finished = await Task.WhenAny(work, Task.Delay(Timeout.Infinite, cancellationToken));
            if (finished != work)
            {
                // The start call may still fail later; its error is logged so it is not left
                // unobserved.
                _ = work.ContinueWith(t => _logger.Error(t.Exception.Message, t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                // StartCalibration treats this exception as a timeout and shows the timeout
                // message.
                throw new OperationCanceledException(cancellationToken);
            }

            // Returns the step, or rethrows the start's own exception for StartCalibration to
            // report.
            return await work;
        }

        protected override void CloseLightbox(ToolboxCancelledEventArgs args)
        {
            if (Taring)
            {
                // Closing is refused while taring, so a tare is never cut off by cancel and hide.
                args.StopClose = true;

                return;
            }

            // Cancelling before hiding tells the calibrator the run was abandoned, and then the
            // view state is cleared.
            CancelCalibration();
            Hide();
        }

        private void CancelCalibration()
        {
            try
            {
                _calibrator.CancelCalibration();
            }
            catch (Exception e)
            {
                // A failed cancel is shown as an error state, which enables Back so the user can
                // retry.
                HasError = true;
                _logger.Error(e.Message, e);
            }
        }

        private void Restart()
        {
            CancelCalibration();
            // Cancel must come first so the calibrator is out of its current run before a new
            // start.
            StartCalibration();
        }

        private async void StartCalibration()
        {
            try
            {
                // Clearing the error first switches the view to Error through the HasError setter;
                // the next assignment replaces it with Loading.
                HasError = false;
                ErrorMessage = string.Empty;

                CurrentView = CalibrationVisibleView.Loading;

                // The source times out after MaxTime seconds (10), which ends the wait in
                // GetStartCalibrationState.
                var cancelWaitToken = new CancellationTokenSource(TimeSpan.FromSeconds(MaxTime));

                var state = await GetStartCalibrationState(cancelWaitToken.Token);

                UpdateState(state);

                // The calibration pane is shown only after UpdateState succeeds. If UpdateState
                // gets a null step, it sets HasError, and then this line replaces the Error view
                // with Calibration.
                CurrentView = CalibrationVisibleView.Calibration;
            }
            catch (OperationCanceledException)
            {
                HasError = true;

                // Timeouts get a fixed message and are not logged; the start call may still be
                // running in the background.
                ErrorMessage = Resource.TheCalibrationFailedToLoadDueToATimeOut;
            }
            catch (Exception e)
            {
                _logger.Error(e.Message, e);
                HasError = true;

                // An exception with an empty message falls back to a generic resource text, so the
                // user never sees a blank error.
                if (string.IsNullOrEmpty(e.Message))
                {
                    ErrorMessage = Resource.TheCalibrationFailedToLoad;
                }
                else
                {
                    ErrorMessage = e.Message;
                }
            }
            finally
            {
                // Forces WPF to query every command's CanExecute again, because the view, error
                // and step just changed outside of user input.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private async Task TareAsync()
        {
            // The overlay is shown before any device work so the user sees progress during the
            // blocking call.
            var progressMessage = ProgressOverlayMessage.Show(Resource.Cal_TaringTransitionMessage, true);

            // While true, closing the lightbox is refused and the Tare and diagnostics toggle
            // commands are disabled.
            Taring = true;

            //----------------------------------
            // NOTE : Some devices require diagnostics to be disabled in order to
            //        be tared. So, we can deal with that here.
            //----------------------------------

            var diagnosticsProvider = _device as IDiagnosticsProvider;
            // Records whether diagnostics were on before the tare, so the finally block can
            // restore that setting.
            var diagnosticsEnabled = diagnosticsProvider != null &&
                                     diagnosticsProvider.IsDiagnosticsEnabled;

            try
            {
                if (_device is ITarableDevice tarable)
                {
                    // The device calls run on a worker thread. Diagnostics are turned off first
                    // because taring may require them off.
                    await Task.Run(() =>
                    {
                        if (diagnosticsProvider != null)
                        {
                            diagnosticsProvider.DisableDiagnostics();
                        }

                        try
                        {
                            tarable.Tare();
                        }
                        catch (Exception e)
                        {
                            // Tare failures are reported to the user here and do not reach the
                            // outer catch. The outer catch handles device command errors raised
                            // outside this inner try.
                            Notification.UserNotification.SendError(e.Message,
                                Resource.ConfigurationFailed);
                        }
                    });
                }
            }
            catch (DeviceCommandException e)
            {
                _logger.Error(e.Message, e);
                Notification.UserNotification.SendError(e.Message,
                    Resource.CalibrationViewModel_Tare_Tare_Error);
            }
            finally
            {
                CommandManager.InvalidateRequerySuggested();

                if (diagnosticsProvider != null)
                {
                    // Restores diagnostics to their state before the tare: on if they were on,
                    // otherwise explicitly off.
                    if (diagnosticsEnabled)
                    {
                        diagnosticsProvider.EnableDiagnostics();
                    }
                    else
                    {
                        diagnosticsProvider.DisableDiagnostics();
                    }
                }

                Taring = false;
            }

            // Runs only when no exception other than DeviceCommandException escaped the try.
            progressMessage.RequestHide();
        }

        private void ToggleView()
        {
            if (!(_device is IDiagnosticsProvider diagnosticsProvider))
            {
                return;
            }

            switch (CurrentView)
            {
                // Diagnostics are enabled after the view switches and disabled before it switches
                // back, so the diagnostics pane shows only while the device provides them.
                case CalibrationVisibleView.Calibration:
                    CurrentView = CalibrationVisibleView.Diagnostics;
                    diagnosticsProvider.EnableDiagnostics();
                    break;
                case CalibrationVisibleView.Diagnostics:
                    diagnosticsProvider.DisableDiagnostics();
                    CurrentView = CalibrationVisibleView.Calibration;
                    break;

                default:
                    // Toggling from Loading, Error or None throws. CanToggleView rules out all
                    // three.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private async void Transition()
        {
            // A fixed ten-second limit on waiting for the next step, separate from MaxTime.
            _tokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(10d));

            try
            {
                Transitioning = true;

                // Only valid settings are saved before the step moves on; CanExecuteTransition
                // normally blocks the command while any setting is invalid.
                foreach (var settingProp in SettingProperties)
                {
                    if (!settingProp.Item2.IsInvalid)
                        settingProp.Item2.Save();
                }

                var transition = await TransitionToNextState(_tokenSource.Token);

                // A null transition is treated as the end of the run and cancels it. No error is
                // shown and the view stays open.
                if (transition == null)
                {
                    CancelCalibration();
                }
                else if (transition.Exception != null)
                {
                    //...Just log the exception----
                    _logger.Error(transition.ErrorMessage, transition.Exception);
                    
                    //...log error----
                    CancelCalibration();
                    // The error comes from the transition object rather than an exception thrown
                    // here, so its ErrorMessage is shown as is.
                    HasError = true;
                    ErrorMessage = transition.ErrorMessage;
                }
                else
                {
                    //----
                    //  The state had changed in response to having submitted the VM,
                    //  so we update the VM per the new state.
                    //----

                    UpdateState(transition.NextState);
                }
            }
            catch (OperationCanceledException)
            {
                // A timeout does not cancel the calibrator, because the transition may still be
                // running on the worker thread.
                HasError = true;

                ErrorMessage = Resource.TheCalibrationFailedDueToTheTransitionTimingOut;
            }
            catch (Exception e)
            {
                _logger.Error(e.Message, e);
                CancelCalibration();
                HasError = true;

                ErrorMessage = Resource.Cal_UnknownError;
            }
            finally
            {
                // Cleared on every path so the commands that depend on it are enabled again after
                // the requery.
                Transitioning = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private async Task<CalibrationStateTransition> TransitionToNextState(CancellationToken cancellationToken)
        {
            // The transition runs on a worker thread so a slow device doesn't block the UI. The
            // wait ends when the token fires, even if the transition is still running.
            var work = Task.Run(() => {return CurrentState.Transition();}, cancellationToken);

            // Uses the same pattern as GetStartCalibrationState: the infinite delay finishes only
            // on timeout, and a late failure of the abandoned work is logged.
            var finished = await Task.WhenAny(work, Task.Delay(Timeout.Infinite, cancellationToken));
            if (finished != work)
            {
                _ = work.ContinueWith(t => _logger.Error(t.Exception.Message, t.Exception), TaskContinuationOptions.OnlyOnFaulted);
                throw new OperationCanceledException(cancellationToken);
            }

            return await work;
        }

        private void UpdateState(ICalibrationState calibrationState)
        {
            // The old step's handlers are removed first, so events from a replaced step no longer
            // update this view model.
            if (CurrentState != null)
            {
                CurrentState.PropertyChanged -= OnCalibrationStatePropertyChanged;
                if (CurrentState is CalibrationState previous)
                    previous.StateTransitionTriggered -= OnStateTransitionTriggered;
            }

            CurrentState = calibrationState;

            // A null step is reported as an error and the method stops here. Messages, data and
            // settings from the previous step are kept.
            if (CurrentState == null)
            {
                HasError = true;
                ErrorMessage =
                    Resource.CalibratorViewModel_UpdateState_Calibration_failed_due_to_an_empty_state_being_returned_from_the_calibrator;

                return;
            }
            

            CurrentState.PropertyChanged += OnCalibrationStatePropertyChanged;
            if (CurrentState is CalibrationState current)
                current.StateTransitionTriggered += OnStateTransitionTriggered;

            // The command requery runs before the property change below, because CanExecute may be
            // called while the new step is applied.
            CommandManager.InvalidateRequerySuggested();


            // Note that CanTransition gets updated after the above call
            // to RequerySuggested because the CommandManager sometimes
            // calls CanExecute when it applies the change in state
            // apparently.
            RaisePropertyChanged("CanTransition");

            Message = calibrationState.Message;
            TransitionMessage = calibrationState.TransitionMessage;

            // Wraps each data item of the new step in a fresh view model; the DataProperties
            // setter cleans up the old ones.
            DataProperties = calibrationState.DataProperties.Select(dataProperty =>
            {
                return new DevicePropertyViewModel(dataProperty);
            }).ToList();

            // Create the setting tracker and its descriptions provider.
            SettingWatcher = new SettingWatcher();
            _settingsProviderDescriptionProvider = null;
            if (_device != null)
            {
                // An IDevice supplies descriptions first. If the object is not an IDevice, an
                // ISettingsProvider is used instead, and otherwise there are no descriptions.
                if (_device is IDevice dev)
                {
                    _settingsProviderDescriptionProvider = dev.DescriptionProvider;
                }
                else if (_device is ISettingsProvider provider)
                {
                    _settingsProviderDescriptionProvider = provider.DescriptionProvider;
                }
            }

            // Make sure to detach from the current settings collection, if we have one.
            if (SettingProperties != null)
            {
                foreach (var settingProperty in SettingProperties)
                {
                    if (settingProperty.Item2 is DeviceSettingViewModel dsvm)
                    {
                        dsvm.ValueChanged -= OnSettingViewModelValueChanged;
                    }
                }
            }
            
            // Each tuple pairs a setting with its view model. UpdateSettings and the cleanup above
            // find view models through these pairs.
            SettingProperties = new ObservableCollection<Tuple<IDeviceSetting, IPersistableSetupItem>>(calibrationState.SettingProperties.Select(settingProperty =>
            {
                //----------------------------------
                // NOTE : This creates a list of tuples, the item 1 is the IDeviceSetting and
                // item 2 is the DeviceSettingViewModel of the IDeviceSetting.
                // This is here for tracking purposes, so that we can make sure the
                // settings get disposed of.
                //----------------------------------
                return new Tuple<IDeviceSetting, IPersistableSetupItem>(settingProperty, DeviceSettingViewModel.GetViewModel(settingProperty, SettingWatcher, _settingsProviderDescriptionProvider, _logger));
            }).ToList());

            //--------------------------------------
            //NOTE:  Loop through setting list and attach to settings
            //       ViewModels ValueChanged events
            //--------------------------------------
            foreach (var settingProperty in SettingProperties)
            {
                if (settingProperty.Item2 is DeviceSettingViewModel dsvm)
                {
                    dsvm.ValueChanged += OnSettingViewModelValueChanged;
                }
            }

            // Changes to the step's settings list update the shown settings in place rather than
            // rebuilding all of them. This handler is attached once per call to UpdateState.
            calibrationState.SettingProperties.CollectionChanged += (sender, args) =>
            {
                UpdateSettings(calibrationState.SettingProperties);
            };

            // A snapshot of the view models at this point; settings that UpdateSettings adds or
            // removes later do not change this list.
            SettingWatcher.ValidChildren = SettingProperties.Select(s => s.Item2).ToList();

            VideoPath = calibrationState.VideoPath;
            // Assigned last so that the CanTransition binding updates after all other step data is
            // in place.
            CanTransition = calibrationState.CanTransition;
        }

        private void OnCalibrationStatePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The names are compared with this class's own property names, so the step must raise
            // PropertyChanged with the same names "CanTransition" and "Message".
            if (e.PropertyName == nameof(CanTransition))
            {
                CanTransition = CurrentState?.CanTransition ?? false;
            }
            else if (e.PropertyName == nameof(Message))
            {
                Message = CurrentState?.Message;
            }
        }

        /// <summary>A step that moves on by itself, once the device is ready, hands its next step on.</summary>
        private void OnStateTransitionTriggered(object sender, CalibrationStateTransition e)
        {
            // Runs the same swap as a manual Transition, but without saving settings or a timeout.
            UpdateState(e.NextState);
        }

        private void OnSettingViewModelValueChanged(object sender, ValueChangedEventArgs<object> e)
        {
            // Only DeviceSettingViewModel instances are hooked to this handler, so the cast
            // matches every hooked sender.
            var settingViewModel = (DeviceSettingViewModel) sender;

            // Lets the step react to a value before it is saved; with no current step the change
            // is ignored.
            CurrentState?.PreviewSettingChanged(settingViewModel.Setting, e.NewValue);
        }

        public static LightboxMessage Show(ICalibrator calibrator, object pluginInterface,
            Func<ICalibrator, CalibrationState> startProc = null)
        {
            // Builds the message and sends it right away; callers that need to send later can use
            // GetLightboxMessage.
            var lightboxMessage = GetLightboxMessage(calibrator, pluginInterface, startProc);
            lightboxMessage.Send();

            return lightboxMessage;
        }

        public static LightboxMessage GetLightboxMessage(ICalibrator calibrator, object pluginInterface,
            Func<ICalibrator, CalibrationState> startProc = null)
        {
            // The calibrator, device and start delegate are packed into the payload in the order
            // the LightboxPayload constructor expects.
            return new MelbevoLightboxMessage<CalibratorViewModel.LightboxPayload>(MelbevoLightbox.Calibration,
                new CalibratorViewModel.LightboxPayload(pluginInterface, calibrator, startProc));
        }


    }
}
