using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Event data whose handlers may do asynchronous work: each handler passes its work to
    /// <see cref="HandleAsync(Func{Task})"/>, and the raiser can await <see cref="WhenHandled"/>.
    /// </summary>
    public class HandledDeviceEventArgs : EventArgs
    {
        private readonly List<Task> _handlingTasks = new List<Task>();

        public Task HandleAsync(Func<Task> handler)
        {
            var task = handler();
            lock (_handlingTasks)
            {
                _handlingTasks.Add(task);
            }

            return task;
        }

        public void AddHandlingTask(Task task)
        {
            lock (_handlingTasks)
            {
                _handlingTasks.Add(task);
            }
        }

        /// <summary>Completes when every handler's work has completed.</summary>
        public Task WhenHandled()
        {
            lock (_handlingTasks)
            {
                return Task.WhenAll(_handlingTasks.ToArray());
            }
        }
    }

    /// <summary>
    /// Raised when a device or module is enabled.
    /// </summary>
    public class EnabledEventArgs : HandledDeviceEventArgs
    {
        public EnabledEventArgs(IEnableable enableable, bool isReconnect = false)
        {
            Enableable = enableable;
            IsReconnect = isReconnect;
        }

        public IEnableable Enableable { get; }

        public IDevice Device => Enableable as IDevice;

        public bool IsReconnect { get; }
    }

    /// <summary>
    /// Raised when a device or module is disabled, expectedly or not.
    /// </summary>
    public class DisabledEventArgs : HandledDeviceEventArgs
    {
        public DisabledEventArgs(IEnableable enableable, string reason, bool unexpected, bool recoverable, Exception exception = null)
        {
            Enableable = enableable;
            Reason = reason;
            Unexpected = unexpected;
            Recoverable = recoverable;
            Exception = exception;
        }

        public DisabledEventArgs(IEnableable enableable)
            : this(enableable, null, false, true)
        {
        }

        public IEnableable Enableable { get; }

        public IDevice Device => Enableable as IDevice;

        public string Reason { get; }

        public string Message => Reason;

        public bool Unexpected { get; }

        public bool Recoverable { get; }

        /// <summary>True while the device tries to restore the connection by itself.</summary>
        public bool Recovering { get; set; }

        public Exception Exception { get; }

        public Exception Error => Exception;
    }

    /// <summary>
    /// Raised when a device meets an error. Handlers decide by setting Abort, Retry or Ignore.
    /// </summary>
    public class ErrorEventArgs : HandledDeviceEventArgs
    {

        public ErrorEventArgs(string message)
            : this(message, null)
        {
        }

        public ErrorEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public ErrorEventArgs(string message, Exception exception, bool canAbort, bool canRetry)
            : this(message, exception)
        {
            CanAbort = canAbort;
            CanRetry = canRetry;
        }

        public string Message { get; set; }

        public Exception Exception { get; }

        public string Caption { get; set; }

        public bool IsWarning { get; set; }

        public bool CanAbort { get; set; }

        public bool CanRetry { get; set; }

        public bool Abort { get; set; }

        public bool Retry { get; set; }

        public bool Ignore { get; set; }

        public bool Handled { get; set; }

        public string AbortText { get; set; }

        public string RetryText { get; set; }

        public string IgnoreText { get; set; }

        public int ErrorCode { get; set; }

        /// <summary>True once a handler has decided (abort, retry or ignore).</summary>
        public bool IsDecided => Abort || Retry || Ignore;

        /// <summary>Waits for the tasks handlers added to finish.</summary>
        public Task HandleAsync() => WhenHandled();
    }

    /// <summary>
    /// Importance of a warning.
    /// </summary>
    public enum Severity
    {
        Info,
        Warning,
        Warn = Warning,
        SmallWaring,
        Level2,
        High,
        Serious,
        Critical
    }

    /// <summary>
    /// Codes that tell warnings apart.
    /// </summary>
    public enum WarningCodes
    {
        None,
        OutOfTare,
        FirmwareTimeout,
        Failure,
        GrainCartEmpty,
        ActionRequired
    }

    /// <summary>
    /// Raised when a device has a warning to show.
    /// </summary>
    public class WarningEventArgs : EventArgs
    {
        public WarningEventArgs(string message)
        {
            Message = message;
            Severity = Severity.Warning;
        }

        public WarningEventArgs(string message, string caption)
            : this(message)
        {
            Caption = caption;
        }

        public WarningEventArgs(string message, string caption, WarningCodes code)
            : this(message, caption)
        {
            Code = code;
        }

        public string Message { get; }

        public string Caption { get; set; }

        public WarningCodes Code { get; set; }

        /// <summary>The device's own number for the warning.</summary>
        public int WarningCode { get; set; }

        public Severity Severity { get; set; }
    }

    /// <summary>
    /// Carries an exception with a message.
    /// </summary>
    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public ExceptionEventArgs(Exception exception)
            : this(exception?.Message, exception)
        {
        }

        public string Message { get; }

        public Exception Exception { get; }
    }

    /// <summary>
    /// Raised when a tare value is out of range.
    /// </summary>
    public class TareWarningEventArgs : EventArgs
    {
        public TareWarningEventArgs(double tareValue, IDeviceProperty deviceProperty, string propertyOwner)
        {
            TareValue = tareValue;
            Property = deviceProperty;
            PropertyOwner = propertyOwner;
        }

        public double TareValue { get; }

        public IDeviceProperty Property { get; }

        public IDeviceProperty DeviceProperty => Property;

        /// <summary>The name of the module the property belongs to.</summary>
        public string PropertyOwner { get; set; }

        public string ModuleName => PropertyOwner;

        public bool IsMaxTare { get; set; }

        public TareType TareType { get; set; }
    }

    /// <summary>
    /// Raised when the printer reports an error.
    /// </summary>
    public class PrintErrorEventArgs : EventArgs
    {
        public PrintErrorEventArgs(string message)
        {
            Message = message;
        }

        public PrintErrorEventArgs(string message, int errorCode)
            : this(message)
        {
            ErrorCode = errorCode;
        }

        public string Message { get; }

        public int ErrorCode { get; }
    }

    /// <summary>
    /// Raised when an actuator's limit switch did not trip in time.
    /// </summary>
    public class LimitSwitchTimedOutEventArgs : EventArgs
    {
        public LimitSwitchTimedOutEventArgs(string actuatorName, ActuationType actuationType)
        {
            ActuatorName = actuatorName;
            ActuationType = actuationType;
        }

        public string ActuatorName { get; }

        /// <summary>The movement that timed out.</summary>
        public ActuationType ActuationType { get; }
    }

    /// <summary>
    /// Raised when collection of a device is halted or released.
    /// </summary>
    public class HaltedEventArgs : EventArgs
    {
        public HaltedEventArgs(bool isHalted, string message = null)
        {
            IsHalted = isHalted;
            Message = message;
        }

        public bool IsHalted { get; }

        public string Message { get; }
    }

    /// <summary>
    /// Raised when collection is enabled or disabled.
    /// </summary>
    public class CollectionEnabledChangedArgs : HandledDeviceEventArgs
    {
        public CollectionEnabledChangedArgs(bool collectionEnabled, CollectionMode mode)
        {
            CollectionEnabled = collectionEnabled;
            Mode = mode;
        }

        public bool CollectionEnabled { get; }

        public bool NewValue => CollectionEnabled;

        public bool OriginalValue => !CollectionEnabled;

        public CollectionMode Mode { get; }
    }

    /// <summary>
    /// Carries cycle and observer numbers of a collection event.
    /// </summary>
    public class CollectionEventArgs : HandledDeviceEventArgs
    {
        public CollectionEventArgs(int observer, int currentCycle, int completedCycles, bool isFlush = false)
        {
            Observer = observer;
            CurrentCycle = currentCycle;
            CompletedCycles = completedCycles;
            IsFlush = isFlush;
        }

        public int Observer { get; }

        public int CurrentCycle { get; }

        public int CompletedCycles { get; }

        public bool IsFlush { get; }

        public bool Flush => IsFlush;

        public bool FlushCycle => IsFlush;

        public bool Cancel { get; set; }

        public bool CanProceed { get; set; } = true;
    }

    /// <summary>
    /// Carries the numbers of a sub-sample cycle.
    /// </summary>
    public class SubSampleEventArgs : CollectionEventArgs
    {
        public SubSampleEventArgs(int observer, int currentCycle, int completedCycles, int currentSubCycle, int completedSubCycles)
            : this(observer, currentCycle, completedCycles, false, currentSubCycle, completedSubCycles)
        {
        }

        public SubSampleEventArgs(int observer, int currentCycle, int completedCycles, bool isFlush, int currentSubCycle, int completedSubCycles)
            : base(observer, currentCycle, completedCycles, isFlush)
        {
            CurrentSubCycle = currentSubCycle;
            CompletedSubCycles = completedSubCycles;
        }

        public int CurrentSubCycle { get; }

        public int CompletedSubCycles { get; }

        public int SubSampleNumber => CurrentSubCycle;
    }

    /// <summary>
    /// Carries the numbers of a completed sub-cycle of a sub-cycle device.
    /// </summary>
    public class SubCycleEventArgs : SubSampleEventArgs
    {
        public SubCycleEventArgs(int observer, int currentCycle, int completedCycles, bool isFlush, int currentSubCycle, int completedSubCycles)
            : base(observer, currentCycle, completedCycles, isFlush, currentSubCycle, completedSubCycles)
        {
        }
    }
}
