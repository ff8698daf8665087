// Stand-in for JS.Common.RingBuffer<T>: a fixed-size buffer that drops its oldest items when full.
using System;

namespace JS.Common
{
    public class RingBuffer<T>
    {
        private readonly object _gate = new object();
        private readonly T[] _items;
        private int _start;
        private int _count;

        public RingBuffer(int capacity)
        {
            if (capacity <= 0)
                throw new ArgumentOutOfRangeException(nameof(capacity));
            _items = new T[capacity];
        }

        public int Capacity => _items.Length;

        public int Count
        {
            get
            {
                lock (_gate)
                    return _count;
            }
        }

        public void Add(T item)
        {
            lock (_gate)
            {
                _items[(_start + _count) % _items.Length] = item;
                if (_count < _items.Length)
                    _count++;
                else
                    _start = (_start + 1) % _items.Length;
            }
        }

        /// <summary>The oldest items, up to count, left in the buffer.</summary>
        public T[] Peek(int count)
        {
            lock (_gate)
            {
                count = Math.Max(0, Math.Min(count, _count));
                var result = new T[count];
                for (var i = 0; i < count; i++)
                    result[i] = _items[(_start + i) % _items.Length];
                return result;
            }
        }

        /// <summary>Takes the oldest items, up to count, out of the buffer.</summary>
        public T[] Read(int count)
        {
            lock (_gate)
            {
                var result = Peek(count);
                _start = (_start + result.Length) % _items.Length;
                _count -= result.Length;
                return result;
            }
        }

        public void Clear()
        {
            lock (_gate)
            {
                _start = 0;
                _count = 0;
                Array.Clear(_items, 0, _items.Length);
            }
        }
    }
}
