// Stand-in for JS.Common.Caching.ConcurrentLruCache: a thread-safe read-through cache that drops the least recently used entry when full.
using System;
using System.Collections.Generic;
using System.Linq;

namespace JS.Common.Caching
{
    public class ConcurrentLruCache<TKey, TValue>
    {
        private readonly Func<TKey, TValue> _loader;
        private readonly int _capacity;
        private readonly Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _entries = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
        private readonly LinkedList<KeyValuePair<TKey, TValue>> _usage = new LinkedList<KeyValuePair<TKey, TValue>>();
        private readonly object _lock = new object();

        public ConcurrentLruCache(Func<TKey, TValue> loader, int capacity)
        {
            if (capacity < 1) throw new ArgumentOutOfRangeException(nameof(capacity));
            _loader = loader ?? throw new ArgumentNullException(nameof(loader));
            _capacity = capacity;
        }

        /// <summary>
        /// Returns the cached value, loading and caching it first when the key is not held. A null
        /// value is cached like any other.
        /// </summary>
        public TValue Get(TKey key)
        {
            if (TryGetValue(key, out TValue value)) return value;

            value = _loader(key);
            lock (_lock)
            {
                if (_entries.TryGetValue(key, out var node))
                {
                    _usage.Remove(node);
                }
                else if (_entries.Count >= _capacity)
                {
                    _entries.Remove(_usage.Last.Value.Key);
                    _usage.RemoveLast();
                }

                _entries[key] = _usage.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
            }

            return value;
        }

        /// <summary>
        /// Looks only at what is held; never calls the loader.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (_lock)
            {
                if (_entries.TryGetValue(key, out var node))
                {
                    _usage.Remove(node);
                    _usage.AddFirst(node);
                    value = node.Value.Value;
                    return true;
                }
            }

            value = default(TValue);
            return false;
        }

        /// <summary>
        /// Puts a value in under the key, replacing what was held, without calling the loader.
        /// </summary>
        public void Override(TKey key, TValue value)
        {
            lock (_lock)
            {
                if (_entries.TryGetValue(key, out var node))
                {
                    _usage.Remove(node);
                }
                else if (_entries.Count >= _capacity)
                {
                    _entries.Remove(_usage.Last.Value.Key);
                    _usage.RemoveLast();
                }

                _entries[key] = _usage.AddFirst(new KeyValuePair<TKey, TValue>(key, value));
            }
        }

        public void Invalidate(TKey key)
        {
            lock (_lock)
            {
                if (_entries.TryGetValue(key, out var node))
                {
                    _entries.Remove(key);
                    _usage.Remove(node);
                }
            }
        }

        /// <summary>
        /// Drops every entry whose key matches.
        /// </summary>
        public void Invalidate(Func<TKey, bool> predicate)
        {
            lock (_lock)
            {
                foreach (var key in _entries.Keys.Where(predicate).ToList())
                {
                    _usage.Remove(_entries[key]);
                    _entries.Remove(key);
                }
            }
        }

        public void InvalidateAll()
        {
            lock (_lock)
            {
                _entries.Clear();
                _usage.Clear();
            }
        }
    }
}
