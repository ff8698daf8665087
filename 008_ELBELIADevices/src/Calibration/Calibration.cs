using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices.Calibration
{
    /// <summary>A calibration the user runs through its states.</summary>
    public interface ICalibrator
    {
        string Name { get; }

        bool TareOnCompletion { get; }

        bool Advanced { get; }

        CalibrationState StartCalibration();

        void CancelCalibration();

        void CompleteCalibration();
    }

    /// <summary>The model of a custom calibration view; it decides whether the step may move on.</summary>
    public interface ICustomCalibrationViewModel
    {
        bool CanExecuteTransition();
    }

    /// <summary>Names and describes a calibration step.</summary>
    public interface IDescriptor
    {
        string Name { get; }

        string DisplayName { get; }

        string Description { get; }
    }

    /// <summary>A moisture (chamber) calibration that can also start again from an existing curve.</summary>
    public interface IChamberCalibrator : ICalibrator, IDescriptor
    {
        bool CanRecalibrate { get; }

        CalibrationState StartRecalibration(MoistureCurve baseCalibration);
    }

    /// <summary>Gives the calibrations a device offers.</summary>
    public interface ICalibratorProvider
    {
        IList<ICalibrator> Calibrators { get; }

        /// <summary>Whether the device polls its diagnostics (the calibrations show live values).</summary>
        bool IsDiagnosticsEnabled { get; set; }
    }

    /// <summary>One step of a calibration as the screens see it.</summary>
    public interface ICalibrationState : INotifyPropertyChanged
    {
        string Message { get; }

        string TransitionMessage { get; }

        bool CanTransition { get; }

        bool CanExitCalibration { get; }

        string VideoPath { get; }

        /// <summary>A view the step shows instead of the standard one; null for none.</summary>
        object CustomView { get; }

        ObservableCollection<IDeviceProperty> DataProperties { get; }

        ObservableCollection<IDeviceSetting> SettingProperties { get; }

        /// <summary>Whether the user may switch between the step's views.</summary>
        bool CanToggleView { get; }

        /// <summary>Tells the step a setting is being changed to <paramref name="value"/>.</summary>
        void PreviewSettingChanged(IDeviceSetting setting, object value);

        CalibrationStateTransition Transition();
    }

    /// <summary>
    /// One step of a calibration: its message, the properties to show and enter, an optional
    /// video, and the transition to the next step.
    /// </summary>
    public abstract class CalibrationState : ICalibrationState
    {
        private string _message;
        private string _transitionMessage;
        private string _videoPath;
        private object _customView;
        private bool _canToggleView = true;

        protected CalibrationState()
        {
        }

        public string Message
        {
            get => _message;
            protected set => SetField(ref _message, value);
        }

        public string TransitionMessage
        {
            get => _transitionMessage;
            protected set => SetField(ref _transitionMessage, value);
        }

        public string VideoPath
        {
            get => _videoPath;
            protected set => SetField(ref _videoPath, value);
        }

        public object CustomView
        {
            get => _customView;
            set => SetField(ref _customView, value);
        }

        public virtual bool IsPortraitVideo => false;

        public bool CanToggleView
        {
            get => _canToggleView;
            protected set => SetField(ref _canToggleView, value);
        }

        public virtual void PreviewSettingChanged(IDeviceSetting setting, object value)
        {
        }

        public abstract bool CanTransition { get; }

        public virtual bool CanExitCalibration => true;

        /// <summary>Live values shown during the step.</summary>
        public ObservableCollection<IDeviceProperty> DataProperties { get; } = new ObservableCollection<IDeviceProperty>();

        /// <summary>Values the user enters during the step.</summary>
        public ObservableCollection<IDeviceSetting> SettingProperties { get; } = new ObservableCollection<IDeviceSetting>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised when the step moves on by itself (not by the user's transition).</summary>
        public event EventHandler<CalibrationStateTransition> StateTransitionTriggered;

        public abstract CalibrationStateTransition Transition();

        protected void TriggerStateTransition(CalibrationState nextState)
        {
            StateTransitionTriggered?.Invoke(this, new CalibrationStateTransition(nextState));
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }
    }

    /// <summary>The result of a transition: the next state, or an error.</summary>
    public class CalibrationStateTransition : EventArgs
    {
        public CalibrationStateTransition(CalibrationState nextState)
        {
            NextState = nextState;
        }

        public CalibrationStateTransition(string errorMessage, Exception exception)
        {
            ErrorMessage = errorMessage;
            Exception = exception;
        }

        /// <summary>A failed transition told by its message alone.</summary>
        public CalibrationStateTransition(string errorMessage)
            : this(errorMessage, new InvalidOperationException(errorMessage))
        {
        }

        /// <summary>A failed transition; the value that failed is kept in the exception's data.</summary>
        public CalibrationStateTransition(string errorMessage, object failedValue)
            : this(errorMessage, new InvalidOperationException(errorMessage) { Data = { ["Value"] = failedValue } })
        {
        }

        public CalibrationState NextState { get; }

        public string ErrorMessage { get; }

        public Exception Exception { get; }
    }

    /// <summary>
    /// A one-shot timeout started by hand: after Start(ms) it raises TimeoutOccurred unless
    /// stopped first.
    /// </summary>
    public class ManualTimeoutProvider : IDisposable
    {
        private readonly object _lock = new object();
        private Timer _timer;

        public bool IsRunning { get; private set; }

        public bool IsFinished { get; private set; }

        public event EventHandler TimeoutOccurred;

        public void Start(int milliseconds)
        {
            lock (_lock)
            {
                _timer?.Dispose();
                IsFinished = false;
                IsRunning = true;
                _timer = new Timer(OnTimeout, null, milliseconds, Timeout.Infinite);
            }
        }

        public void Stop()
        {
            lock (_lock)
            {
                _timer?.Dispose();
                _timer = null;
                IsRunning = false;
            }
        }

        private void OnTimeout(object state)
        {
            lock (_lock)
            {
                if (!IsRunning)
                {
                    return;
                }

                IsRunning = false;
                IsFinished = true;
            }

            TimeoutOccurred?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose() => Stop();
    }
}
