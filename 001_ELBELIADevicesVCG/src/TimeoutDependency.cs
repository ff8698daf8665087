/*
 * Holds a halted flag that subclasses set; IsHaltedChanged is raised only when the value actually
 * changes, so the event carries the new value together with its negation as the other value.
 */
using System;

using JS.Common;

namespace ELBELIA.Devices.VCG
{
    public abstract class TimeoutDependency
    {
        private bool _isHalted;

        public event EventHandler<ValueChangedEventArgs<bool>> IsHaltedChanged;

        public bool IsHalted
        {
            get
            {
                return _isHalted;
            }
            protected set
            {
                if (_isHalted == value)
                    return;

                _isHalted = value;
                RaiseIsHaltedChanged(value);
            }
        }

        private void RaiseIsHaltedChanged(bool newValue)
        {
            IsHaltedChanged?.Invoke(this, new ValueChangedEventArgs<bool>(newValue, !newValue));
        }
    }
}
