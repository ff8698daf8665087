using System;
using System.Collections.Generic;
using JS.Common;

namespace ELBELIA.Devices.VCG.Commands
{
    /// <summary>
    /// One entry of a command group's SDO object as the group holds it: <see cref="Value"/> is the
    /// last value read from or sent by the device (null, for a nullable type, until one arrives),
    /// <see cref="ValueChanged"/> tells each change, <see cref="Query"/> reads the entry and
    /// <see cref="SetValue"/> writes it.
    /// </summary>
    public class CommandProperty<T>
    {
        private readonly object _lock = new object();
        private readonly Func<IDeviceCommandResult> _query;
        private readonly Func<T, IDeviceCommandResult> _store;
        private T _value;

        internal CommandProperty(string name, Func<IDeviceCommandResult> query, Func<T, IDeviceCommandResult> store = null)
        {
            Name = name;
            _query = query;
            _store = store;
        }

        public string Name { get; }

        public T Value
        {
            get
            {
                lock (_lock)
                    return _value;
            }
        }

        public event EventHandler<ValueChangedEventArgs<T>> ValueChanged;

        /// <summary>Reads the entry from the device; the reply sets the value.</summary>
        public IDeviceCommandResult Query()
        {
            return _query?.Invoke() ?? DeviceCommandResult.Completed();
        }

        /// <summary>
        /// Writes the value to the device; the property takes it once the device has acknowledged
        /// the write.
        /// </summary>
        public CommandPropertyResult SetValue(T value)
        {
            if (_store == null)
                throw new InvalidOperationException($"{Name} is read by the device only");

            var result = new CommandPropertyResult(_store(value));
            result.CommandSucceeded(args => Receive(value));
            return result;
        }

        /// <summary>Takes a value the device sent; a different value raises ValueChanged.</summary>
        internal void Receive(T value)
        {
            T oldValue;
            lock (_lock)
            {
                oldValue = _value;
                if (EqualityComparer<T>.Default.Equals(oldValue, value))
                    return;
                _value = value;
            }

            ValueChanged?.Invoke(this, new ValueChangedEventArgs<T>(value, oldValue));
        }

        /// <summary>Forgets the value (no event), so the next value the device sends is a change.</summary>
        internal void Reset()
        {
            lock (_lock)
                _value = default;
        }
    }
}
