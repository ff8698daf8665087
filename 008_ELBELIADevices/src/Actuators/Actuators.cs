/*
 * Defines the shared actuator vocabulary: the states an actuator can be in, the kinds of movement
 * it makes, how an actuation ended, the payload for state changes, and the exception thrown on
 * failure. IActuator covers anything that opens, closes and cycles. IGateActuator adds the
 * actuator's module and output numbers, its transition times, its limit switches and raw pulses.
 * IActuatorProvider lets a device expose its actuators. Callers start movements with Open, Close,
 * Cycle or Pulse, then follow progress through StateChanged and the limit-switch events.
 */
using System;
using System.Collections.Generic;
using ELBELIA.Devices.Commands;

namespace ELBELIA.Devices.Actuators
{
    /// <summary>Where an actuator stands.</summary>
    public enum ActuatorState
    {
        /// <summary>
        /// Unknown is the first member and so has the value 0, which makes default(ActuatorState)
        /// equal Unknown.
        /// </summary>
        Unknown,
        Open,
        Opened,
        Opening,
        OpenFail,
        Close,
        Closed,
        Closing,
        CloseFail
    }

    /// <summary>The kind of movement an actuator makes.</summary>
    public enum ActuationType
    {
        /// <summary>
        /// Unknown is the first member here as well, so an uninitialised ActuationType is Unknown.
        /// </summary>
        Unknown,
        Open,
        OpenActuation,
        Opening,
        Close,
        CloseActuation,
        Cycle,
        Push,
        Extended,
        Retract,
        Retraction,
        Oscillating,
        Interval
    }

    /// <summary>How an actuation ended.</summary>
    public enum ActuationResult : byte
    {
        Success,
        NormalCompletion,
        LimitSwitchTimeout
    }

    /// <summary>Raised when an actuator's state changes.</summary>
    public class ActuatorStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// actuationType is optional and stays null when the caller gives no kind of movement.
        /// </summary>
        public ActuatorStateChangedEventArgs(ActuatorState state, ActuationType? actuationType = null)
        {
            State = state;
            ActuationType = actuationType;
        }

        public ActuatorState State { get; }

        public ActuationType? ActuationType { get; }
    }

    /// <summary>Thrown when an actuator fails to move.</summary>
    public class ActuationException : Exception
    {
        public ActuationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// This overload keeps the underlying failure as InnerException.
        /// </summary>
        public ActuationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>Something that opens, closes and cycles (a gate, cup or wiper).</summary>
    public interface IActuator
    {
        string Name { get; }

        IList<string> Categories { get; }

        ActuatorState State { get; }

        bool IsOpen { get; }

        bool IsClosed { get; }

        bool OpenPending { get; }

        bool ClosePending { get; }

        string OpenVerb { get; }

        string CloseVerb { get; }

        int CycleTime { get; }

        int OpenStateTime { get; }

        /// <summary>
        /// The time is nullable, so an actuator can report that it has no value.
        /// </summary>
        int? LastActuationTime { get; }

        bool FailActuatorCommandsOnLimitSwitchTimeout { get; }

        /// <summary>
        /// The callback defaults to null, and every call returns an IDeviceCommandResult for the
        /// started command.
        /// </summary>
        IDeviceCommandResult Open(DeviceCommandCallback callback = null);

        IDeviceCommandResult Close(DeviceCommandCallback callback = null);

        IDeviceCommandResult Cycle(DeviceCommandCallback callback = null);

        void ResetPending();

        event EventHandler<ActuatorStateChangedEventArgs> StateChanged;
    }

    /// <summary>A gate actuator on a module output, with limit switches.</summary>
    public interface IGateActuator : IActuator
    {
        int ModuleNumber { get; }

        int RelativeModuleActuatorNumber { get; }

        int AbsoluteActuatorNumber { get; }

        bool IsUnipolar { get; }

        int OpenTransitionTime { get; }

        int CloseTransitionTime { get; }

        bool LimitSwitchOnOpen { get; }

        bool LimitSwitchOnClose { get; }

        bool OpenLimitSwitchActive { get; }

        bool CloseLimitSwitchActive { get; }

        /// <summary>
        /// Unlike Open, Close and Cycle, Pulse has no default for its callback, so callers must
        /// pass one, even if it is null.
        /// </summary>
        IDeviceCommandResult Pulse(int drive, int end, int transitionTime, DeviceCommandCallback callback);

        event EventHandler OpenLimitSwitchChanged;

        event EventHandler CloseLimitSwitchChanged;

        event EventHandler<LimitSwitchTimedOutEventArgs> LimitSwitchTimedOut;
    }

    /// <summary>A device that has actuators.</summary>
    public interface IActuatorProvider
    {
        IList<IActuator> Actuators { get; }
    }
}
