// Stand-in for JS.Common.ValueChangedEventArgs<T>: the new and the old value of a change.
using System;

namespace JS.Common
{
    public class ValueChangedEventArgs<T> : EventArgs
    {
        public ValueChangedEventArgs(T newValue, T oldValue)
        {
            NewValue = newValue;
            OldValue = oldValue;
        }

        public T NewValue { get; }

        public T OldValue { get; }
    }
}
