// Stands in for DorneBex.Core.Caching.LruCache<TKey,TValue> of the maker's core library: a bounded cache that creates missing values and drops the least recently used.
using System;
using System.Collections.Generic;

namespace DorneBex.Core.Caching
{
    public sealed class LruCache<TKey, TValue> where TKey : notnull
    {
        private readonly Func<TKey, TValue> _valueFactory;
        private readonly int _capacity;
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _map = new();
        private readonly LinkedList<KeyValuePair<TKey, TValue>> _order = new();
        private readonly object _sync = new();

        public LruCache(Func<TKey, TValue> valueFactory, int capacity)
        {
            if (capacity < 1) throw new ArgumentOutOfRangeException(nameof(capacity));
            _valueFactory = valueFactory ?? throw new ArgumentNullException(nameof(valueFactory));
            _capacity = capacity;
        }

        public int Count
        {
            get
            {
                lock (_sync) return _map.Count;
            }
        }

        /// <summary>Returns the cached value, creating it when missing; the least recently used entry goes when full.</summary>
        public TValue Get(TKey key)
        {
            lock (_sync)
            {
                if (_map.TryGetValue(key, out var node))
                {
                    _order.Remove(node);
                    _order.AddFirst(node);
                    return node.Value.Value;
                }

                var value = _valueFactory(key);
                _map[key] = _order.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
                if (_map.Count > _capacity)
                {
                    var last = _order.Last!;
                    _order.RemoveLast();
                    _map.Remove(last.Value.Key);
                }
                return value;
            }
        }
    }
}
