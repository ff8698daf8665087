namespace ELBELIA.Devices.VCG.Emulator.H2
{
    using ELBELIA.Devices.VCG.Commands;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides a simple state machine controller for simulating the operation of a VCG actuator.
    /// </summary>
    public class ActuatorController : StateMachine<VCGActuatorState, ActuatorCommand>
    {
        /// <summary>
        /// Starts signaled, so waiters return at once even before the control thread runs. It is
        /// set only while the loop rests in Open or Close waiting for a command. It is reset when Open
        /// or Close is sent toward the other end, and again once a command arrives, so it stays
        /// unsignaled through Opening and Closing.
        /// </summary>
        private readonly ManualResetEvent _actuationCompleteEvent = new ManualResetEvent(true);

        /// <summary>
        /// Initializes a new instance of the <see cref="ActuatorController"/> class.
        /// </summary>
        /// <param name="vcgActuatorId">The VCG actuator identifier.</param>
        /// <param name="openTransitionTime">The open transition time, in milliseconds..</param>
        /// <param name="closeTransitionTime">The close transition time, in milliseconds.</param>
        /// <param name="initialState">The initial state.</param>
        public ActuatorController(
            byte vcgActuatorId,
            int openTransitionTime,
            int closeTransitionTime,
            VCGActuatorState initialState = VCGActuatorState.Open)
            : base(initialState)
        {
            VCGActuatorId = vcgActuatorId;
            OpenTransitionTime = openTransitionTime;
            CloseTransitionTime = closeTransitionTime;
        }

        /// <summary>
        /// Gets the handle that is signaled when this actuator is at rest.
        /// </summary>
        /// <value>
        /// The <see cref="WaitHandle"/> used to wait for actuation to complete.
        /// </value>
        public WaitHandle ActuationCompleteWaitHandle => _actuationCompleteEvent;

        /// <summary>
        /// Gets or sets the amount of time in milliseconds to transition to the close state.
        /// </summary>
        /// <value>
        /// The amount of time, in milliseconds, to transition to the close state.
        /// </value>
        public int CloseTransitionTime { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance has a cycle pending.
        /// </summary>
        /// <remarks>A 'cycle pending' means that a cycle operation completed has yet to complete.</remarks>
        /// <value>
        ///   <c>true</c> if this instance has a cycle pending; otherwise, <c>false</c>.
        /// </value>
        public bool CyclePending { get; private set; }

        /// <summary>
        /// Gets or sets the amount of time in milliseconds to pause at the open state.
        /// </summary>
        /// <value>
        /// The open state time in milliseconds.
        /// </value>
        public int OpenStateTime { get; set; }

        /// <summary>
        /// Gets or sets the VCG actuator identifier.
        /// </summary>
        public byte VCGActuatorId { get; set; }

        /// <summary>
        /// Gets or sets the amount of time in milliseconds to transition to the open state.
        /// </summary>
        /// <value>
        /// The amount of time, in milliseconds, to transition to the open state.
        /// </value>
        public int OpenTransitionTime { get; set; }

        /// <summary>
        /// Signals the actuator to close.
        /// </summary>
        public void Close()
        {
            if (State != VCGActuatorState.Close)
            {
                _actuationCompleteEvent.Reset();
            }

            CommandQueue.Send(ActuatorCommand.Close);
        }

        /// <summary>
        /// Signals the actuator to cycle open.
        /// </summary>
        /// <param name="openStateTime">The amount of time, in milliseconds, to stay in the open state.</param>
        public void Cycle(int openStateTime)
        {
            // Stored only for callers, because ControlTask never reads it. A Cycle therefore just
            // moves the actuator to the opposite end, like Open or Close would.
            OpenStateTime = openStateTime;
            CommandQueue.Send(ActuatorCommand.Cycle);
        }

        /// <summary>
        /// Signals the actuator to open.
        /// </summary>
        public void Open()
        {
            if (State != VCGActuatorState.Open)
            {
                _actuationCompleteEvent.Reset();
            }

            CommandQueue.Send(ActuatorCommand.Open);
        }

        /// <inheritdoc />
        protected override void ControlTask()
        {
            /*
             * Values simulated consistent with hardware behavior:
             * - The 'Cycle' method sets the open state time, but does not guarantee that the open state time
             *   is respected. It is the application's responsibility to manage the open state time, as well
             *   as the timing of subsequent open/close commands.
             */
            while (true)
            {
                // The states run in one ring: Close, Opening, Open, Closing and back to Close.
                // Cycle is accepted in both rest states and starts whichever transition leads away
                // from the current one.
                switch (State)
                {
                    case VCGActuatorState.Closing:
                        // Simulated close transition time:
                        Task.Delay(CloseTransitionTime).Wait();
                        // State changes only after the delay elapses. Commands sent meanwhile are
                        // only examined once the loop reaches a rest state.
                        State = VCGActuatorState.Close;
                        break;

                    case VCGActuatorState.Close:
                        _actuationCompleteEvent.Set();

                        // Block on open or cycle command:
                        var inboundCommand = WaitAnyCommand(ActuatorCommand.Open, ActuatorCommand.Cycle);
                        _actuationCompleteEvent.Reset();
                        // Stays true through the transition and the following rest, until the next
                        // command overwrites it.
                        CyclePending = inboundCommand == ActuatorCommand.Cycle;
                        State = VCGActuatorState.Opening;
                        break;

                    case VCGActuatorState.Opening:
                        // Simulated open transition time:
                        Task.Delay(OpenTransitionTime).Wait();
                        State = VCGActuatorState.Open;
                        break;

                    case VCGActuatorState.Open:
                        _actuationCompleteEvent.Set();
                        var commandValue = WaitAnyCommand(ActuatorCommand.Close, ActuatorCommand.Cycle);
                        _actuationCompleteEvent.Reset();
                        CyclePending = commandValue == ActuatorCommand.Cycle;
                        State = VCGActuatorState.Closing;
                        break;

                    // The loop never enters these states. Passing one as initialState makes the
                    // control thread throw on its first pass.
                    case VCGActuatorState.OpenFail:
                    case VCGActuatorState.CloseFail:
                    case VCGActuatorState.Unknown:
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
