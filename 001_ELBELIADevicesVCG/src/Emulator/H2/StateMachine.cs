/*
 * Base for command processors that also track a current state. Every assignment to State raises
 * StateChanged with the new and old values, even when they are equal. Start resets State to its
 * initial value before the base processor starts.
 */
using System;
using JS.Common;

namespace ELBELIA.Devices.VCG.Emulator.H2
{
    public abstract class StateMachine<TState, TCommand> : CommandProcessor<TCommand>
    {
        public event EventHandler<ValueChangedEventArgs<TState>> StateChanged;

        private readonly TState _initialState;

        protected StateMachine(TState initialState)
        {
            _initialState = _state = initialState;
        }

        private TState _state;
        public TState State
        {
            get => _state;
            set
            {
                TState oldValue = _state;
                _state = value;
                StateChanged?.Invoke(this, new ValueChangedEventArgs<TState>(value, oldValue));
            }
        }

        public override void Start()
        {
            State = _initialState;
            base.Start();
        }
    }
}
