// Stands in for the GetOrAdd dictionary helper of the maker's core library: returns the value of a key, adding the factory's value first when the key is missing.
using System.Collections.Generic;

namespace DorneBex.Core
{
    public static class DictionaryExtensions
    {
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, System.Func<TValue> valueFactory)
        {
            if (!dictionary.TryGetValue(key, out var value))
            {
                value = valueFactory();
                dictionary.Add(key, value);
            }

            return value;
        }
    }
}
